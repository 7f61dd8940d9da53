using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Garveto;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The event jobs (gaps/jobs.md J26-J31) from the start, as a player drives them.</summary>
public class EventJobTests
{
	// On Home: the login bonus and the news that greet the player are closed, then the event
	// menu is opened (its clip ends with EventButtonStartAnimationEnd).
	static void OpenEventMenu(GameRun game)
	{
		game.Do("send StateLoginBonus.TouchEvent", "send StateLoginBonus.destroy", "wait 1",
			"send StateDialogWebView.OkButtonEvent", "wait 1",
			"send StateHomeBar.EventButtonEvent", "send StateHomeBar.EventButtonStartAnimationEnd");
	}

	static string ToRanking(GameRun game)
	{
		game.ToHome();
		OpenEventMenu(game);
		return game.Do("send StateHomeBar.RankingDetailButtonEvent", "wait 3", "screen");
	}

	static string ToComboChallenge(GameRun game)
	{
		game.ToHome();
		OpenEventMenu(game);
		return game.Do("send StateHomeBar.ComboChallengeButtonEvent", "wait 3", "screen");
	}

	// Back to Home with the header's Home button, then into the ranking event again.
	static string RankingAgain(GameRun game)
	{
		game.Do("send StateHeader.HomeButtonEvent", "wait 3");
		OpenEventMenu(game);
		return game.Do("send StateHomeBar.RankingDetailButtonEvent", "wait 3", "screen");
	}

	static GameServer.Request Request(GameRun game, string endPoint)
	{
		return game.Server.Requests.Last(r => r.EndPoint == endPoint);
	}

	// How the game's clock shows a schedule time on this machine.
	static string Local(long unixTime, string format)
	{
		return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime.ToString(format);
	}

	// The finger pressed and lifted on the first reward slot of the first row of a reward list.
	static void TapFirstReward(GameRun game, string rowClass)
	{
		Component row = Commands.Find(rowClass);
		var slot = (GameObject)row.GetType().GetField("list1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row);
		Vector3 position = Camera.main.WorldToScreenPoint(slot.transform.position);
		Input.SetTouch(position, true);
		game.Do("send " + rowClass + ".PressStartEvent");
		Input.SetTouch(position, false);
		game.Do("send " + rowClass + ".PressEndEvent");
	}

	// Changes the shipped master data of this run before the game downloads it.
	static void EditMasterData(GameRun game, Action<JObject> edit)
	{
		string file = Path.Combine(game.ServerData, "master_data.json");
		JObject master = JObject.Parse(File.ReadAllText(file));
		edit(master);
		File.WriteAllText(file, master.ToString());
	}

	// ranking_start's reply with the player's own row at that rank with those points.
	static string OwnRanking(int rank, int point)
	{
		return "{\"user_ranking\":{\"1\":{\"ranking_id\":1,\"ranking\":" + rank + ",\"point\":" + point + ",\"name\":\"たびびと\",\"title_id\":2," +
			"\"character_id1\":17,\"character_id2\":20,\"character_id3\":23,\"character_id4\":26,\"is_own_ranking\":" + rank + "}}}";
	}

	// J26: the ranking event from Home's event menu: the player's rank, points and next reward.
	[Fact]
	public void RankingEventShowsRankPointsAndNextReward()
	{
		using (var game = new GameRun())
		{
			string screen = ToRanking(game);
			Assert.StartsWith("state: Ranking", screen);
			Assert.Contains("StateRanking.titleLabel: 東京ご当地イベント", screen);
			Assert.Contains("StateRanking.scheduleCloseLabel: " + Local(4102358399, "M月d日 HH:mm:ss"), screen);
			Assert.Contains("StateRanking.rankingLabel: 3rd  720pt", screen);
			Assert.Contains("StateRanking.nameLabel: Next... 1000pt", screen);
			Assert.Equal("0", Request(game, "ranking_start").Fields["title_id"]);
			Assert.Equal(720, UserRankingListModel.Instance.Get().point);

			// The ranking map's own button comes back to it.
			screen = game.Do("send StateRanking.RankingMapButtonEvent", "wait 5", "send StateMap.RankingButtonEvent", "wait 3", "screen");
			Assert.StartsWith("state: Ranking", screen);
			Assert.Equal(new[] { "ranking_start", "map_start", "ranking_start" }, game.Calls().Skip(3).ToArray());
		}
	}

	// J27: the group ranking list, in rank order, the player's place in the title.
	[Fact]
	public void GroupRankingListsTheGroup()
	{
		using (var game = new GameRun())
		{
			ToRanking(game);
			string screen = game.Do("send StateRanking.RankingButtonEvent", "wait 2", "screen");
			Assert.Contains("StateDialogRankingList.titleLabel: グループランキング : 3 / 4 位", screen);
			string[] ranks = screen.Split('\n').Where(l => l.StartsWith("RankingListItem.rankLabel")).ToArray();
			Assert.Equal(new[] { "1st", "2nd", "3rd", "4th" }, ranks.Select(l => l.Split(' ')[1]).ToArray());
			Assert.Contains("RankingListItem.nameLabel: マスター見習い  たびびと", screen);
			Assert.Contains("RankingListItem.pointLabel: 720pt", screen);
			Assert.False(Request(game, "ranking_start").Fields.ContainsKey("title_id"));
			Assert.Equal(4, UserRankingListModel.Instance.GetList().Count);

			screen = game.Do("send StateDialogRankingList.OkButtonEvent", "send StateDialogRankingList.destroy", "wait 1", "screen");
			Assert.DoesNotContain("RankingListItem", screen);
		}
	}

	// J28: the ranking, point and combo challenge reward lists; a tapped reward opens its detail.
	[Fact]
	public void RewardListsShowTheRewardsAndAnItemsDetail()
	{
		using (var game = new GameRun())
		{
			ToRanking(game);
			string screen = game.Do("send StateRanking.RankingRewardButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogRankingRewardRankingList.titleLabel: ランキングほうしゅう : 3rd", screen);
			Assert.Contains("RankingRewardRankingListItem.rankingLabel: 1st", screen);
			Assert.Contains("RankingRewardRankingListItem.rankingLabel: 2 ~ 10th", screen);
			Assert.Contains("RankingRewardRankingListItem.titleLabel1: ご当地チャンピオン", screen);

			TapFirstReward(game, "RankingRewardRankingListItem");
			screen = game.Do("wait 1", "send StateDialogRankingRewardRankingList.OkButtonEvent", "screen");
			Assert.Contains("StateDialogItemDetail.nameLabel: ご当地チャンピオン", screen);
			Assert.Contains("StateDialogItemDetail.descriptionLabel: ご当地イベントで1位になったのしょうごう", screen);
			// The list stays open under the detail.
			Assert.Contains("StateDialogRankingRewardRankingList.titleLabel", screen);
			game.Do("send StateDialogItemDetail.OkButtonEvent", "send StateDialogItemDetail.destroy", "wait 1",
				"send StateDialogRankingRewardRankingList.OkButtonEvent", "send StateDialogRankingRewardRankingList.destroy", "wait 1");

			screen = game.Do("send StateRanking.PointRewardButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogRankingRewardPointList.titleLabel: ポイントほうしゅう : 720 pt", screen);
			Assert.Contains("RankingRewardPointListItem.pointLabel: 500pt", screen);
			Assert.Contains("RankingRewardPointListItem.amountLabel1: × 1000", screen);
			TapFirstReward(game, "RankingRewardPointListItem");
			Assert.Contains("StateDialogItemDetail.nameLabel: クリスタル", game.Do("wait 1", "screen"));
			game.Do("send StateDialogItemDetail.OkButtonEvent", "send StateDialogItemDetail.destroy", "wait 1",
				"send StateDialogRankingRewardPointList.OkButtonEvent", "send StateDialogRankingRewardPointList.destroy");

			game.Do("send StateHeader.HomeButtonEvent", "wait 3");
			OpenEventMenu(game);
			screen = game.Do("send StateHomeBar.ComboChallengeButtonEvent", "wait 3", "send StateComboChallenge.ComboChallengeRewardButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogComboChallengeRewardList.titleLabel: チャレンジほうしゅう : 320 m", screen);
			Assert.Contains("ComboChallengeRewardListItem.distanceLabel: 1000 m", screen);
			Assert.Contains("ComboChallengeRewardListItem.amountLabel2: × 5", screen);
			TapFirstReward(game, "ComboChallengeRewardListItem");
			Assert.Contains("StateDialogItemDetail.nameLabel: ひかりのスコア", game.Do("wait 1", "screen"));
			Assert.Equal(new[] { "ranking_start", "home_start", "combo_challenge_start" }, game.Calls().Skip(3).ToArray());
		}
	}

	// J29: a quest of the ranking map sends the ranking id; the result adds up the event points
	// and hands out the point rewards reached, then the ranking map comes back.
	[Fact]
	public void RankingMapQuestEarnsPointsAndRewards()
	{
		using (var game = new GameRun())
		{
			ToRanking(game);
			string screen = game.Do("send StateRanking.RankingMapButtonEvent", "wait 5", "send MapCharacter.OnMapCharacterPressEvent", "wait 3", "screen");
			Assert.Contains("StateQuestConfirm.questName: ご当地イベント・やさしい", screen);
			game.Do("send StateQuestConfirm.OkButtonEvent", "wait 3", "send StateQuestConfirmDeck.OkButtonEvent", "wait 5");
			Assert.Equal("1", Request(game, "quest_start").Fields["ranking_id"]);
			Assert.Equal("6", Request(game, "quest_start").Fields["quest_id"]);

			BattleJobTests.Fight(game);
			BattleJobTests.Pass(game, 3);
			game.Do("wait 2", "send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 1",
				"send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 60");
			Assert.Equal("1", Request(game, "quest_save").Fields["ranking_id"]);
			screen = game.Screen();
			Assert.StartsWith("state: QuestResult", screen);
			Assert.Contains("StateQuestResult.basePointLabel: 300", screen);
			Assert.Contains("StateQuestResult.locationBonusLabel: 100", screen);
			Assert.Contains("StateQuestResult.characterBonusLabel: 120", screen);
			Assert.Contains("StateQuestResult.rankingPointLabel: 520", screen);

			screen = game.Do("send StateQuestResult.OnPress", "wait 1", "screen");
			Assert.Contains("StateDialogGet.message: 100pt イベントほうしゅうゲット！", screen);
			Assert.Contains("StateDialogGet.amountLabel: × 5", screen);
			screen = game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1", "screen");
			Assert.Contains("StateDialogGet.message: 500pt イベントほうしゅうゲット！", screen);
			screen = game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1",
				"send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 3",
				"send StateQuestResult.OnPress", "wait 3", "send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 1",
				"send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1", "send StateQuestResult.OnPress", "wait 3", "screen");
			Assert.StartsWith("state: Map", screen);
			Assert.True(MasterRankingListModel.Instance.IsRankingMap);
			Assert.Equal(13300L, UserQuestStockModel.Instance.Get().totalScore);
		}
	}

	// J30: the combo challenge hub from Home's event menu: the schedule and the best record.
	[Fact]
	public void ComboChallengeHubShowsScheduleAndBestRecord()
	{
		using (var game = new GameRun())
		{
			string screen = ToComboChallenge(game);
			Assert.StartsWith("state: ComboChallenge", screen);
			Assert.Contains("StateComboChallenge.scheduleOpenLabel: " + Local(1577836800, "M月d日 HH:mm:ss"), screen);
			Assert.Contains("StateComboChallenge.comboLabel: 18 コンボ", screen);
			Assert.Contains("StateComboChallenge.distanceLabel: 320 m", screen);
			Assert.Equal("combo_challenge_start", game.Calls().Last());
			Assert.Equal(320L, UserComboChallengeListModel.Instance.Get().distance);
		}
	}

	// J31: a combo challenge run sends the challenge's id, its result shows the distance flown
	// and the rewards reached, and the end goes back home.
	[Fact]
	public void ComboChallengeRunShowsItsResultAndGoesHome()
	{
		using (var game = new GameRun())
		{
			ToComboChallenge(game);
			string screen = game.Do("send StateComboChallenge.ComboChallengeButtonEvent", "wait 3", "screen");
			Assert.Contains("StateQuestConfirm.questName: コンボチャレンジ", screen);
			game.Do("send StateQuestConfirm.OkButtonEvent", "wait 3", "send StateQuestConfirmDeck.OkButtonEvent", "wait 5");
			Assert.Equal("1", Request(game, "quest_start").Fields["combo_challenge_id"]);
			Assert.Equal("9", Request(game, "quest_start").Fields["quest_id"]);

			BattleJobTests.Fight(game);
			BattleJobTests.Pass(game, 3);
			screen = game.Do("wait 3", "send StateComboChallengeResult.BaloonAnimationEndEvent", "wait 3", "screen");
			var save = Request(game, "quest_save");
			Assert.Equal("1", save.Fields["combo_challenge_id"]);
			Assert.True(save.Fields.ContainsKey("last_combo") && save.Fields.ContainsKey("last_damage"));
			Assert.StartsWith("state: ComboChallengeResult", screen);
			Assert.Contains("StateComboChallengeResult.finishLocationLabel: 北の港町", screen);
			Assert.Contains("StateComboChallengeResult.comboLabel: 18 コンボ", screen);
			Assert.Contains("StateComboChallengeResult.damageLabel: 1200", screen);
			Assert.Contains("StateComboChallengeResult.distanceLabel: 620 m", screen);
			Assert.Contains("StateDialogGet.message: 100m イベントほうしゅうゲット！", screen);

			screen = game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1",
				"send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1",
				"send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1",
				"send StateComboChallengeResult.ComboChallengeResultEnd", "wait 3", "screen");
			Assert.StartsWith("state: Home", screen);
			Assert.Equal(new[] { "quest_save", "home_start" }, game.Calls().Skip(game.Calls().Length - 2).ToArray());
		}
	}

	// A run with no start position recorded (GPS off): the balloon still plays, so the result can
	// go on to the distance.
	[Fact]
	public void ComboChallengeResultWithoutAStartPositionGoesOn()
	{
		using (var game = new GameRun())
		{
			JObject save = JObject.Parse(File.ReadAllText(Path.Combine(game.ServerData, "quest_save.json")));
			save["user_combo_challenge_stock"]["start_latitude"] = 0;
			game.Reply("quest_save", save.ToString());
			ToComboChallenge(game);
			game.Do("send StateComboChallenge.ComboChallengeButtonEvent", "wait 3", "send StateQuestConfirm.OkButtonEvent", "wait 3",
				"send StateQuestConfirmDeck.OkButtonEvent", "wait 5");
			BattleJobTests.Fight(game);
			BattleJobTests.Pass(game, 3);
			game.Do("wait 3");
			Assert.Contains("BaloonAnimation", StateComboChallengeResult.Instance.animations.Played);
		}
	}

	// A server error on the way home from the result returns to the title with nothing of the
	// result over it.
	[Fact]
	public void ComboChallengeResultIsGoneAfterAServerError()
	{
		using (var game = new GameRun())
		{
			ToComboChallenge(game);
			game.Do("send StateComboChallenge.ComboChallengeButtonEvent", "wait 3", "send StateQuestConfirm.OkButtonEvent", "wait 3",
				"send StateQuestConfirmDeck.OkButtonEvent", "wait 5");
			BattleJobTests.Fight(game);
			BattleJobTests.Pass(game, 3);
			game.ErrorToTitle("home_start", "StateComboChallengeResult", "wait 3", "send StateComboChallengeResult.BaloonAnimationEndEvent", "wait 3",
				"send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1", "send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1",
				"send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1", "send StateComboChallengeResult.ComboChallengeResultEnd", "wait 3");
		}
	}

	// No event in schedule: the event menu says when to come back, and nothing is asked of the
	// server; an event not yet open counts as none, as does one already closed.
	[Fact]
	public void EventsOutOfScheduleSayToComeBackNextTime()
	{
		using (var game = new GameRun())
		{
			EditMasterData(game, master => {
				master["master_ranking"]["1"]["open_at"] = 4102358300;
				master["master_combo_challenge"]["1"]["close_at"] = 1577836900;
			});
			game.ToHome();
			OpenEventMenu(game);
			string screen = game.Do("send StateHomeBar.RankingDetailButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: 次回のご当地イベントをお楽しみに！", screen);
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 1",
				"send StateHomeBar.ComboChallengeButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: 次回のコンボチャレンジをお楽しみに！", screen);
			Assert.StartsWith("state: Home", screen);
			Assert.DoesNotContain("ranking_start", game.Calls());
			Assert.DoesNotContain("combo_challenge_start", game.Calls());
		}
	}

	// The next reward is the first threshold above the points: one reached exactly is behind
	// the player (and stamped in the list); past the last one the event is complete.
	[Fact]
	public void NextRewardIsTheFirstThresholdAboveThePoints()
	{
		using (var game = new GameRun())
		{
			game.Reply("ranking_start", OwnRanking(2, 500));
			Assert.Contains("StateRanking.nameLabel: Next... 1000pt", ToRanking(game));
			game.Do("send StateRanking.PointRewardButtonEvent", "wait 1");
			bool[] stamps = Enumerable.Range(1, 3).Select(n => Commands.Find("RankingRewardPointListItem#" + n))
				.Select(row => ((GameObject)row.GetType().GetField("stamp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row)).activeSelf).ToArray();
			Assert.Equal(new[] { true, true, false }, stamps);
			game.Do("send StateDialogRankingRewardPointList.OkButtonEvent", "send StateDialogRankingRewardPointList.destroy");

			game.Reply("ranking_start", OwnRanking(1, 1000));
			Assert.Contains("StateRanking.nameLabel: コンプリート！", RankingAgain(game));
		}
	}

	// The rank reads 1st, 2nd, 3rd, then Nth (11th, 12th...), on the screen and the reward list;
	// a player with no row in the group sees placeholders everywhere.
	[Fact]
	public void RankTextFollowsTheOwnRank()
	{
		using (var game = new GameRun())
		{
			game.Reply("ranking_start", OwnRanking(1, 2400));
			Assert.Contains("StateRanking.rankingLabel: 1st  2400pt", ToRanking(game));
			Assert.Contains("StateDialogRankingRewardRankingList.titleLabel: ランキングほうしゅう : 1st",
				game.Do("send StateRanking.RankingRewardButtonEvent", "wait 1", "screen"));
			game.Do("send StateDialogRankingRewardRankingList.OkButtonEvent", "send StateDialogRankingRewardRankingList.destroy");

			game.Reply("ranking_start", OwnRanking(2, 1800));
			Assert.Contains("StateRanking.rankingLabel: 2nd  1800pt", RankingAgain(game));
			game.Reply("ranking_start", OwnRanking(12, 90));
			Assert.Contains("StateRanking.rankingLabel: 12th  90pt", RankingAgain(game));

			game.Reply("ranking_start", "{\"user_ranking\":{}}");
			string screen = RankingAgain(game);
			Assert.Contains("StateRanking.rankingLabel:  -- th  -- pt", screen);
			screen = game.Do("send StateRanking.RankingButtonEvent", "wait 2", "screen");
			Assert.Contains("StateDialogRankingList.titleLabel: グループランキング :  --  / -- 位", screen);
			Assert.DoesNotContain("RankingListItem", screen);
		}
	}
}
