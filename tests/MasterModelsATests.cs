/*
 * Exercises the first group of master list models, one behaviour per test, each starting from a
 * fresh data directory. Every test calls TestScene.NewDataDir, adds the model components it needs
 * through TestScene.Add, fills them from JSON text with Set, MultiSet or CreateTable, and then
 * asserts on the models' queries. Json turns literal text into the dictionary shape the setters
 * take. Now gives the current Unix time in seconds, so schedule windows can be built one or two
 * hours around the moment the test runs. Quest builds one quest row so that each test varies only
 * the schedule, the weather flags, the time zone and the enemy list.
 */
using System;
using System.Collections.Generic;
using Garveto;
using Xunit;

/// <summary>
/// Rules of the master models for items, locations, login bonus, missions, point shop,
/// prefectures, quests and ranking that the screens rely on.
/// </summary>
public class MasterModelsATests
{
	static Dictionary<string, object> Json (string text)
	{
		// The as cast yields null, rather than throwing, when the text parses to something other
		// than a JSON object; every caller here passes an object literal.
		return MiniJSON.Json.Deserialize (text) as Dictionary<string, object>;
	}

	static long Now ()
	{
		// Rows below set open_at and close_at to this value plus or minus 3600 or 7200, which is
		// one or two hours either side of the test's start.
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
	}

	/// <summary>
	/// One quest row; every time zone is allowed so that the tests do not depend on the hour.
	/// </summary>
	static string Quest (int questId, long openAt, long closeAt, int sunny, int rainy, string enemies, int timeZone = 1)
	{
		// Returns a key and value pair, not a whole object, so callers join several with commas
		// and wrap them in braces. All three time-zone flags take timeZone, cloudy and snowy stay
		// 0, and enemies is spliced raw into enemy_object, so it must be empty or a list of
		// already formatted members.
		return "\"" + questId + "\":{\"quest_id\":" + questId + ",\"name\":\"q" + questId + "\",\"difficulty\":1,\"stamina\":5," +
			"\"character_exp\":10,\"first_clear_item_id\":0,\"god_reward_second\":60,\"open_at\":" + openAt + ",\"close_at\":" + closeAt + "," +
			"\"time_zone_morning\":" + timeZone + ",\"time_zone_evening\":" + timeZone + ",\"time_zone_night\":" + timeZone + "," +
			"\"weather_sunny\":" + sunny + ",\"weather_cloudy\":0,\"weather_rainy\":" + rainy + ",\"weather_snowy\":0," +
			"\"enemy_object\":{" + enemies + "}}";
	}

	[Fact]
	public void QuestCondition_FollowsScheduleTimeZoneAndWeather ()
	{
		TestScene.NewDataDir ();
		MasterQuestListModel model = TestScene.Add<MasterQuestListModel> ();
		GameController gameController = TestScene.Add<GameController> ();
		long now = Now ();
		// Quest 1 has no schedule, 2 closed an hour ago, 3 opens in an hour, 4 spans now, and 5
		// allows no time zone; all allow only sunny weather.
		model.MultiSet (Json ("{" +
			Quest (1, 0, 0, 1, 0, "") + "," +
			Quest (2, now - 7200, now - 3600, 1, 0, "") + "," +
			Quest (3, now + 3600, now + 7200, 1, 0, "") + "," +
			Quest (4, now - 3600, now + 3600, 1, 0, "") + "," +
			Quest (5, 0, 0, 1, 0, "", 0) + "}"));

		// weatherId is set on the GameController added above; with 1 the unscheduled quest passes,
		// so 1 is a weather its sunny flag allows.
		gameController.weatherId = 1;
		// closeAt 0: no schedule.
		Assert.True (model.checkQuestCondition (model.Get (1)));
		// The window ended an hour ago, so this quest fails even though its time zone and weather
		// pass.
		Assert.False (model.checkQuestCondition (model.Get (2)));
		// The window has not opened yet.
		Assert.False (model.checkQuestCondition (model.Get (3)));
		// open_at is an hour back and close_at an hour ahead, so now falls inside the window.
		Assert.True (model.checkQuestCondition (model.Get (4)));
		// No time zone allowed.
		Assert.False (model.checkQuestCondition (model.Get (5)));

		// Rainy weather, and the quest allows only sunny.
		gameController.weatherId = 3;
		Assert.False (model.checkQuestCondition (model.Get (1)));
		// No weather known: weather does not hold the quest back.
		gameController.weatherId = 0;
		Assert.True (model.checkQuestCondition (model.Get (1)));
	}

	[Fact]
	public void QuestBoss_IsTheEnemyOfTheLastBattle ()
	{
		TestScene.NewDataDir ();
		MasterQuestListModel model = TestScene.Add<MasterQuestListModel> ();
		MasterEnemyListModel enemies = TestScene.Add<MasterEnemyListModel> ();
		// Enemies 11 to 13 map to characters 101 to 103, so the character id asserted below shows
		// which enemy was picked.
		enemies.MultiSet (Json ("{" +
			"\"11\":{\"enemy_id\":11,\"character_id\":101,\"hp\":1,\"attack\":1,\"defense\":1,\"enemy_attack_ids\":\"\"}," +
			"\"12\":{\"enemy_id\":12,\"character_id\":102,\"hp\":1,\"attack\":1,\"defense\":1,\"enemy_attack_ids\":\"\"}," +
			"\"13\":{\"enemy_id\":13,\"character_id\":103,\"hp\":1,\"attack\":1,\"defense\":1,\"enemy_attack_ids\":\"\"}}"));
		// The last battle (order 2) has two enemies; the one at position 1 is the boss.
		model.MultiSet (Json ("{" + Quest (1, 0, 0, 1, 0,
			"\"1\":{\"enemy_id\":11,\"enemy_order\":1,\"enemy_position\":1}," +
			"\"2\":{\"enemy_id\":12,\"enemy_order\":2,\"enemy_position\":2}," +
			"\"3\":{\"enemy_id\":13,\"enemy_order\":2,\"enemy_position\":1}") + "}"));

		// 103 is enemy 13's character: among the enemy_order 2 rows it wins over enemy 12, even
		// though enemy 12 appears earlier in the text.
		Assert.Equal (103, model.GetBossCharacterId (model.Get (1)));
		// All three enemy_object entries are kept, not only those of the last battle.
		Assert.Equal (3, model.Get (1).enemyObject.Count);
		// An unknown quest has no enemies and no boss.
		Assert.Equal (0, model.GetBossCharacterId (model.Get (99)));
	}

	[Fact]
	public void Stock_KeepsTheRowChosenEvenAfterTheTableIsReplaced ()
	{
		TestScene.NewDataDir ();
		MasterLocationListModel locations = TestScene.Add<MasterLocationListModel> ();
		MasterPointShopListModel pointShop = TestScene.Add<MasterPointShopListModel> ();
		locations.Set (Json ("{\"5\":{\"location_id\":5,\"name\":\"Park\",\"latitude\":35.5,\"longitude\":139.25,\"quest_id\":1,\"area_id\":2,\"prefectures_id\":13}}"));
		pointShop.Set (Json ("{\"1\":{\"point_shop_id\":1,\"point_amount\":100,\"crystal_amount\":10},\"2\":{\"point_shop_id\":2,\"point_amount\":500,\"crystal_amount\":40}}"));

		// The stock holds the row itself rather than its id, as the asserts after the table
		// replacement show.
		locations.SetStock (5);
		// map_start's reply replaces the locations.
		locations.Set (Json ("{\"6\":{\"location_id\":6,\"name\":\"Station\",\"latitude\":35.0,\"longitude\":139.0,\"quest_id\":2,\"area_id\":2,\"prefectures_id\":13}}"));
		Assert.Equal ("Park", locations.GetStock ().name);
		// 35.5 is exactly representable as a float, so Assert.Equal can compare it without a
		// tolerance.
		Assert.Equal (35.5f, locations.GetStock ().latitude);

		pointShop.SetStock (2);
		Assert.Equal (40, pointShop.GetStock ().crystalAmount);
		// An unknown id keeps a default model.
		pointShop.SetStock (9);
		// An id with no row replaces the earlier stock of row 2 with a default model.
		Assert.Equal (0, pointShop.GetStock ().pointShopId);
	}

	[Fact]
	public void UnknownIds_GiveDefaultModels ()
	{
		TestScene.NewDataDir ();
		MasterItemListModel items = TestScene.Add<MasterItemListModel> ();
		MasterPrefecturesListModel prefectures = TestScene.Add<MasterPrefecturesListModel> ();
		MasterMissionListModel missions = TestScene.Add<MasterMissionListModel> ();
		// CreateTable with no argument leaves the tables empty, so each Get below asks for an id
		// with no row.
		items.CreateTable ();
		prefectures.CreateTable ();
		missions.CreateTable ();

		// A missing id gives a model whose int fields are 0 and whose string fields are null,
		// rather than null or an exception.
		Assert.Equal (0, items.Get (1).type);
		Assert.Null (prefectures.Get (1).name);
		Assert.Equal (0, missions.Get (1).missionId);
	}

	[Fact]
	public void RankingInSchedule_IsTheEventWhoseWindowHoldsNow ()
	{
		TestScene.NewDataDir ();
		MasterRankingListModel model = TestScene.Add<MasterRankingListModel> ();
		long now = Now ();
		// Row 1 closed an hour ago; row 2 opened an hour ago, and its close_at exceeds
		// int.MaxValue, so it only fits in a long.
		model.Set (Json ("{" +
			"\"1\":{\"ranking_id\":1,\"area_id\":1,\"prefectures_id\":1,\"banner_id\":1,\"point_image_id\":1,\"description\":\"past\",\"open_at\":" + (now - 7200) + ",\"close_at\":" + (now - 3600) + "}," +
			"\"2\":{\"ranking_id\":2,\"area_id\":1,\"prefectures_id\":1,\"banner_id\":2,\"point_image_id\":2,\"description\":\"now\",\"open_at\":" + (now - 3600) + ",\"close_at\":4102444800}}"));
		// A close time past 2038 (year 2100) must survive the table.
		Assert.Equal (2, model.GetInSchedule ().rankingId);
		Assert.Equal (4102444800L, model.GetInSchedule ().closeAt);

		// Set replaces the whole table rather than merging: row 2 is gone and only the future row
		// 3 remains. With nothing in the window, GetInSchedule gives a default model with
		// rankingId 0.
		model.Set (Json ("{\"3\":{\"ranking_id\":3,\"area_id\":1,\"prefectures_id\":1,\"banner_id\":3,\"point_image_id\":3,\"description\":\"later\",\"open_at\":" + (now + 3600) + ",\"close_at\":" + (now + 7200) + "}}"));
		Assert.Equal (0, model.GetInSchedule ().rankingId);
	}

	[Fact]
	public void Lists_ComeInTheOrderTheScreensShow ()
	{
		TestScene.NewDataDir ();
		MasterMissionListModel missions = TestScene.Add<MasterMissionListModel> ();
		MasterLoginBonusListModel loginBonus = TestScene.Add<MasterLoginBonusListModel> ();
		MasterLocationListModel locations = TestScene.Add<MasterLocationListModel> ();
		// Mission 1 has type 2; missions 2 and 3 share type 1, with values 10 and 3.
		missions.Set (Json ("{" +
			"\"1\":{\"mission_id\":1,\"mission_type\":2,\"mission_value\":5,\"item_id\":1}," +
			"\"2\":{\"mission_id\":2,\"mission_type\":1,\"mission_value\":10,\"item_id\":1}," +
			"\"3\":{\"mission_id\":3,\"mission_type\":1,\"mission_value\":3,\"item_id\":1}}"));
		// Day 2 is given first, so the assert below shows GetAll orders by id, not by input order.
		loginBonus.Set (Json ("{" +
			"\"2\":{\"login_bonus_id\":2,\"type\":3,\"value\":0,\"amount\":100}," +
			"\"1\":{\"login_bonus_id\":1,\"type\":2,\"value\":0,\"amount\":5}}"));
		// Location 0 is a real row in the table; only GetMapAll leaves it out.
		locations.Set (Json ("{" +
			"\"0\":{\"location_id\":0,\"name\":\"tutorial\",\"latitude\":0,\"longitude\":0,\"quest_id\":0,\"area_id\":0,\"prefectures_id\":0}," +
			"\"7\":{\"location_id\":7,\"name\":\"Park\",\"latitude\":35.5,\"longitude\":139.25,\"quest_id\":1,\"area_id\":2,\"prefectures_id\":13}}"));

		// Mission list: by type, then by target value.
		List<int> missionIds = new List<int> ();
		foreach (MasterMissionListModel.MasterMissionModel mission in missions.GetSortMasterMissionListModel ()) {
			missionIds.Add (mission.missionId);
		}
		// 3 (type 1, value 3), then 2 (type 1, value 10), then 1 (type 2): ascending type, then
		// ascending value, regardless of id.
		Assert.Equal (new List<int> { 3, 2, 1 }, missionIds);

		// Login bonus: the nth row is day n.
		Assert.Equal (new List<int> { 1, 2 }, new List<int> (loginBonus.GetAll ().Keys));

		// The map leaves out location 0 (tutorial and travel).
		Assert.Equal (new List<int> { 7 }, new List<int> (locations.GetMapAll ().Keys));
	}

	[Fact]
	public void CreateTable_KeepsRowsOnlyWhenNotDropping ()
	{
		TestScene.NewDataDir ();
		MasterItemListModel items = TestScene.Add<MasterItemListModel> ();
		// More rows than one insert statement takes.
		string json = "{";
		// Each of the 250 rows has amount equal to its id, so Get(250).amount of 250 shows the
		// last row was written.
		for (int id = 1; id <= 250; id++) {
			json += (id == 1 ? "" : ",") + "\"" + id + "\":{\"item_id\":" + id + ",\"type\":2,\"value\":0,\"amount\":" + id + "}";
		}
		items.MultiSet (Json (json + "}"));
		Assert.Equal (250, items.Get (250).amount);

		// With false the existing rows stay, so item 1 still has amount 1.
		items.CreateTable (false);
		Assert.Equal (1, items.Get (1).amount);

		// The default argument drops the rows, so item 1 becomes a default model with amount 0.
		items.CreateTable ();
		Assert.Equal (0, items.Get (1).amount);
	}
}
