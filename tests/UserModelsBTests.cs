using System.Collections.Generic;
using System.Linq;
using Garveto;
using Xunit;

/// <summary>
/// Rules of the user models that the screens rely on: list orders, counts, the tutorial egg, the
/// player's own ranking row and which tables survive a new CreateTable.
/// </summary>
public class UserModelsBTests
{
	private static Dictionary<string, object> Json(string text)
	{
		return MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
	}

	[Fact]
	public void GodListSortsUnhatchedOldestFirstAndCountsThem()
	{
		TestScene.NewDataDir();
		var model = TestScene.Add<UserGodListModel>();
		model.MultiSet(Json(@"{
			""a"": {""location_id"": 1, ""quest_id"": 1, ""total_score"": 10, ""marker"": 1, ""remain_marker"": 0, ""is_got"": true,  ""last_updated_at"": 100},
			""b"": {""location_id"": 2, ""quest_id"": 5, ""total_score"": 20, ""marker"": 2, ""remain_marker"": 1, ""is_got"": false, ""last_updated_at"": 300},
			""c"": {""location_id"": 3, ""quest_id"": 7, ""total_score"": 30, ""marker"": 3, ""remain_marker"": 2, ""is_got"": false, ""last_updated_at"": 200}
		}"));

		var all = model.GetAll();
		Assert.Equal(new[] { "1_1", "2_5", "3_7" }, all.Keys.OrderBy(k => k));
		// Not hatched first, the oldest (first ready) at the top; hatched eggs last.
		Assert.Equal(new[] { "3_7", "2_5", "1_1" }, model.SortUserGodListModel(all).Select(kv => kv.Key));
		Assert.Equal(2, model.GetIsNotGotCount());
		Assert.Equal(0, model.Get(9, 9).locationId);

		var tutorial = model.GetTutorial();
		Assert.Equal(new[] { "0_0" }, tutorial.Keys);
		Assert.False(tutorial["0_0"].isGot);
		// The forced tutorial score (999) beats the tutorial master's 998.
		Assert.True(998 < tutorial["0_0"].totalScore);
	}

	[Fact]
	public void PresentsSortByDeadlineAndAClaimRemovesTheStockedOne()
	{
		TestScene.NewDataDir();
		var model = TestScene.Add<UserPresentListModel>();
		model.MultiSet(Json(@"{
			""1"": {""present_id"": 1, ""type"": 2, ""value"": 0, ""amount"": 5, ""description"": ""a"", ""limited_at"": 3000},
			""2"": {""present_id"": 2, ""type"": 3, ""value"": 0, ""amount"": 9, ""description"": ""b"", ""limited_at"": 1000},
			""3"": {""present_id"": 3, ""type"": 4, ""value"": 0, ""amount"": 1, ""description"": ""c"", ""limited_at"": 2000}
		}"));

		Assert.Equal(new[] { 2, 3, 1 }, model.SortUserPresentListModel(model.GetAll()).Select(kv => kv.Key));

		model.SetStock(3);
		Assert.Equal(3, model.GetStock().presentId);
		model.ClearStock();
		Assert.Equal(0, model.GetStock().presentId);
		Assert.Equal(new[] { 1, 2 }, model.GetAll().Keys.OrderBy(k => k));
	}

	[Fact]
	public void RankingGetIsTheOwnRowAndGetListTheWholeGroupInRankOrder()
	{
		TestScene.NewDataDir();
		var model = TestScene.Add<UserRankingListModel>();
		// No own row yet: the screens show placeholders for rankingId 0.
		model.CreateTable();
		Assert.Equal(0, model.Get().rankingId);

		model.Set(Json(@"{
			""10"": {""ranking_id"": 4, ""ranking"": 3, ""point"": 50,  ""name"": ""me"",  ""title_id"": 0, ""character_id1"": 1, ""character_id2"": 2, ""character_id3"": 3, ""character_id4"": 4, ""is_own_ranking"": 3},
			""11"": {""ranking_id"": 4, ""ranking"": 1, ""point"": 90,  ""name"": ""top"", ""title_id"": 7, ""character_id1"": 1, ""character_id2"": 2, ""character_id3"": 3, ""character_id4"": 4, ""is_own_ranking"": 0},
			""12"": {""ranking_id"": 4, ""ranking"": 2, ""point"": 70,  ""name"": ""two"", ""title_id"": 0, ""character_id1"": 1, ""character_id2"": 2, ""character_id3"": 3, ""character_id4"": 4, ""is_own_ranking"": 0}
		}"));

		// The own row carries the player's rank, which the ranking screens show.
		var own = model.Get();
		Assert.Equal("me", own.name);
		Assert.Equal(3, own.isOwnRanking);
		Assert.Equal(4, own.rankingId);
		Assert.Equal(new[] { "top", "two", "me" }, model.GetList().Values.Select(m => m.name));
	}

	[Fact]
	public void EveryStartTablesKeepTheirRowsWhileSetReplacesTheOthers()
	{
		TestScene.NewDataDir();
		var search = TestScene.Add<UserSearchListModel>();
		var travel = TestScene.Add<UserTravelListModel>();
		var mission = TestScene.Add<UserMissionListModel>();
		var title = TestScene.Add<UserTitleListModel>();
		search.Set(Json(@"{""1"": {""search_id"": 1, ""draw_count"": 3}}"));
		travel.Set(Json(@"{""1"": {""travel_id"": 2, ""quest_id"": 5, ""clear_time"": 61}}"));
		mission.MultiSet(Json(@"{""1"": {""mission_type"": 1, ""mission_value"": 4}}"));
		title.MultiSet(Json(@"{""1"": {""title_id"": 1001}, ""2"": {""title_id"": 1002}}"));

		// Database.DBCopy runs these three on every start.
		search.CreateTable();
		travel.CreateTable();
		mission.CreateTable();
		Assert.Equal(3, search.Get(1).drawCount);
		Assert.Equal(61, travel.Get(2, 5).clearTime);
		Assert.Equal(4, mission.Get(1).missionValue);

		// New data replaces the old rows, for these three as for the others.
		search.Set(Json(@"{""2"": {""search_id"": 2, ""draw_count"": 1}}"));
		title.MultiSet(Json(@"{""2"": {""title_id"": 1002}}"));
		Assert.Equal(0, search.Get(1).drawCount);
		Assert.Equal(new[] { 1002 }, title.GetAll().Keys);
	}
}
