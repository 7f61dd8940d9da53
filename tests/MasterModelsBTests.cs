/*
 * Checks the second group of master list models, each test on a fresh data directory with
 * components added through TestScene.Add and rows loaded from JSON text. Search and PointReward
 * build single JSON members that the tests join into objects, keeping fixed every field except
 * those under test. Several tests insert rows out of id order and then assert the order the
 * queries return. Several also check what a query gives for an id or pair that has no row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garveto;
using Xunit;

/// <summary>
/// Rules of the master models for ranking quests and rewards, searches, the shop, titles and
/// travels that the screens rely on.
/// </summary>
public class MasterModelsBTests
{
	static Dictionary<string, object> Json (string text)
	{
		return MiniJSON.Json.Deserialize (text) as Dictionary<string, object>;
	}

	static long Now ()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
	}

	static string Search (int searchId, long openAt, long closeAt)
	{
		// recommend_character_ids and recommend_skill_ids are comma-separated strings, which the
		// stock test expects as int lists; bannerId is set equal to searchId.
		return "\"" + searchId + "\":{\"search_id\":" + searchId + ",\"banner_id\":" + searchId + ",\"description\":\"s" + searchId + "\"," +
			"\"cost_type\":2,\"cost_amount\":50,\"draw_limit_count\":0,\"open_at\":" + openAt + ",\"close_at\":" + closeAt + "," +
			"\"upper_lottery_count\":10,\"upper_special_count\":1,\"upper_balloon\":\"up\"," +
			"\"under_lottery_count\":1,\"under_special_count\":0,\"under_balloon\":\"\"," +
			"\"recommend_character_ids\":\"11,12\",\"recommend_skill_ids\":\"5,0\"}";
	}

	[Fact]
	public void SearchGetInSchedule_KeepsOpenSearchesInIdOrder_ZeroLeavesASideOpen ()
	{
		TestScene.NewDataDir ();
		MasterSearchListModel model = TestScene.Add<MasterSearchListModel> ();
		long now = Now ();
		// Search 4 spans now, 1 has no schedule, 2 has closed, 3 has not opened, and 5 has open_at
		// 0 with close_at int.MaxValue.
		model.Set (Json ("{" +
			Search (4, now - 3600, now + 3600) + "," +
			Search (1, 0, 0) + "," +
			Search (2, now - 7200, now - 3600) + "," +
			Search (3, now + 3600, now + 7200) + "," +
			Search (5, 0, int.MaxValue) + "}"));

		List<MasterSearchListModel.MasterSearchModel> inSchedule = model.GetInSchedule ();

		// 1 comes before 4 although 4 was given first, and 5 is kept because its zero open_at with
		// a later close_at leaves it open now; 2 and 3 fall outside their windows.
		Assert.Equal (new[] { 1, 4, 5 }, inSchedule.Select (m => m.searchId));
	}

	[Fact]
	public void SearchStock_HoldsTheChosenRow_UnknownIdGivesZero ()
	{
		TestScene.NewDataDir ();
		MasterSearchListModel model = TestScene.Add<MasterSearchListModel> ();
		model.Set (Json ("{" + Search (1, 0, 0) + "," + Search (2, 0, 0) + "}"));

		// Before any SetStock the stock is a default model, so searchId reads 0.
		Assert.Equal (0, model.GetStock ().searchId);

		model.SetStock (2);
		// bannerId equals searchId in the Search helper, so 2 shows that row 2 was picked.
		Assert.Equal (2, model.GetStock ().bannerId);
		Assert.Equal (new List<int> { 11, 12 }, model.GetStock ().recommendCharacterIds);
		// A skill id of 0 (no skill) stays in its place.
		Assert.Equal (new List<int> { 5, 0 }, model.GetStock ().recommendSkillIds);

		// An unknown id resets the stock to a default model rather than keeping row 2.
		model.SetStock (9);
		Assert.Equal (0, model.GetStock ().searchId);
	}

	[Fact]
	public void ShopGetAll_InIdOrder_SetStockPicksTheRow ()
	{
		TestScene.NewDataDir ();
		MasterShopListModel model = TestScene.Add<MasterShopListModel> ();
		// Shop 2 precedes shop 1 in the text, so the assert shows GetAll orders by shop id.
		model.Set (Json ("{\"2\":{\"shop_id\":2,\"amount\":60,\"cost\":600},\"1\":{\"shop_id\":1,\"amount\":5,\"cost\":120}}"));

		Assert.Equal (new[] { 1, 2 }, model.GetAll ().Values.Select (m => m.shopId));

		model.SetStock (2);
		Assert.Equal (60, model.GetStock ().amount);
	}

	static string PointReward (int rankingId, int point, string itemIds)
	{
		// The key joins the ranking id and the point with an underscore, so one ranking can hold
		// many thresholds without key clashes.
		return "\"" + rankingId + "_" + point + "\":{\"ranking_id\":" + rankingId + ",\"point\":" + point + ",\"item_ids\":\"" + itemIds + "\"}";
	}

	[Fact]
	public void RankingRewardPointGetByRankingId_OnlyThatRanking_KeyedByPointAscending ()
	{
		TestScene.NewDataDir ();
		MasterRankingRewardPointListModel model = TestScene.Add<MasterRankingRewardPointListModel> ();
		model.Set (Json ("{" +
			PointReward (1, 500, "3,4") + "," +
			PointReward (1, 100, "2") + "," +
			PointReward (2, 300, "9") + "}"));

		// Only ranking 1's rows come back, keyed by point, with 100 before 500 even though 500 was
		// given first; item_ids becomes an int list.
		Dictionary<int, MasterRankingRewardPointListModel.MasterRankingRewardPointModel> rewards = model.GetByRankingId (1);

		Assert.Equal (new[] { 100, 500 }, rewards.Keys);
		Assert.Equal (new List<int> { 3, 4 }, rewards [500].itemIds);
	}

	[Fact]
	public void RankingRewardPointGetNext_GivesTheNextThresholdAbove_PointZeroPastTheLast ()
	{
		TestScene.NewDataDir ();
		MasterRankingRewardPointListModel model = TestScene.Add<MasterRankingRewardPointListModel> ();
		model.Set (Json ("{" +
			PointReward (1, 100, "2") + "," +
			PointReward (1, 500, "3") + "," +
			PointReward (2, 300, "9") + "}"));

		// From 0 points the first threshold, 100, is next.
		Assert.Equal (100, model.GetNext (1, 0).point);
		// A threshold already reached is not the next one.
		Assert.Equal (500, model.GetNext (1, 100).point);
		// At or past the last threshold there is no next row, and a default model with point 0
		// comes back. Ranking 2's 300 is never chosen, because only the given ranking's rows
		// count.
		Assert.Equal (0, model.GetNext (1, 500).point);
		Assert.Equal (0, model.GetNext (1, 900).point);
	}

	[Fact]
	public void RankingRewardRankingGetByRankingId_OnlyThatRanking_BestBandFirst ()
	{
		TestScene.NewDataDir ();
		MasterRankingRewardRankingListModel model = TestScene.Add<MasterRankingRewardRankingListModel> ();
		// The outer keys are arbitrary strings; rows are grouped by ranking_id and ordered by
		// ranking_upper, not by key.
		model.Set (Json ("{" +
			"\"a\":{\"ranking_id\":1,\"ranking_upper\":4,\"ranking_under\":" + int.MaxValue + ",\"item_ids\":\"7\"}," +
			"\"b\":{\"ranking_id\":1,\"ranking_upper\":1,\"ranking_under\":3,\"item_ids\":\"5,6\"}," +
			"\"c\":{\"ranking_id\":2,\"ranking_upper\":1,\"ranking_under\":1,\"item_ids\":\"8\"}}"));

		List<MasterRankingRewardRankingListModel.MasterRankingRewardRankingModel> bands = model.GetByRankingId (1).Values.ToList ();

		// Band 1 to 3 comes before band 4 onward although it was given second; the open-ended band
		// ends at int.MaxValue.
		Assert.Equal (new[] { 1, 4 }, bands.Select (m => m.rankingUpper));
		Assert.Equal (int.MaxValue, bands [1].rankingUnder);
	}

	[Fact]
	public void RankingQuestGet_ByRankingAndDifficulty_UnknownPairGivesRankingIdZero ()
	{
		TestScene.NewDataDir ();
		MasterRankingQuestListModel model = TestScene.Add<MasterRankingQuestListModel> ();
		model.MultiSet (Json ("{" +
			"\"1\":{\"ranking_id\":1,\"difficulty\":1,\"quest_id\":101}," +
			"\"2\":{\"ranking_id\":1,\"difficulty\":2,\"quest_id\":102}," +
			"\"3\":{\"ranking_id\":2,\"difficulty\":1,\"quest_id\":201}}"));

		// Lookup needs both the ranking id and the difficulty: ranking 1 at difficulty 2 is quest
		// 102.
		Assert.Equal (102, model.Get (1, 2).questId);
		// Ranking 2 has no difficulty 2 row, so a default model comes back rather than ranking 2's
		// difficulty 1 row.
		Assert.Equal (0, model.Get (2, 2).rankingId);
	}

	[Fact]
	public void TravelGetInSchedule_KeepsTravelsOpenNow ()
	{
		TestScene.NewDataDir ();
		MasterTravelListModel model = TestScene.Add<MasterTravelListModel> ();
		long now = Now ();
		// Travel 1 spans now, 2 closed an hour ago, and 3 opens in an hour.
		model.MultiSet (Json ("{" +
			"\"1\":{\"travel_id\":1,\"location_name\":\"a\",\"latitude\":35.5,\"longitude\":139.5,\"open_at\":" + (now - 3600) + ",\"close_at\":" + (now + 3600) + "}," +
			"\"2\":{\"travel_id\":2,\"location_name\":\"b\",\"latitude\":34.5,\"longitude\":135.5,\"open_at\":" + (now - 7200) + ",\"close_at\":" + (now - 3600) + "}," +
			"\"3\":{\"travel_id\":3,\"location_name\":\"c\",\"latitude\":43,\"longitude\":141,\"open_at\":" + (now + 3600) + ",\"close_at\":" + (now + 7200) + "}}"));

		Dictionary<int, MasterTravelListModel.MasterTravelModel> inSchedule = model.GetInSchedule ();

		Assert.Equal (new[] { 1 }, inSchedule.Keys);
	}

	[Fact]
	public void TitleMultiSet_WritesRowsBeyondOneBatch_UnknownIdGivesNullName ()
	{
		TestScene.NewDataDir ();
		MasterTitleListModel model = TestScene.Add<MasterTitleListModel> ();
		List<string> rows = new List<string> ();
		for (int id = 1; id <= 250; id++) {
			// The name carries the JSON escape \n, which the parser turns into a real newline, as
			// the asserts below expect.
			rows.Add ("\"" + id + "\":{\"title_id\":" + id + ",\"name\":\"t\\n" + id + "\",\"description\":\"d" + id + "\"}");
		}
		model.MultiSet (Json ("{" + string.Join (",", rows) + "}"));

		Assert.Equal ("t\n1", model.Get (1).name);
		Assert.Equal ("t\n250", model.Get (250).name);
		// Id 251 has no row, so the default model's name is null.
		Assert.Null (model.Get (251).name);
	}
}
