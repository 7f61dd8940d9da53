using System;
using System.IO;
using System.Linq;
using Garveto;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The map jobs (gaps/jobs.md J15-J17, J23, and J24/J25 up to the quest's start), as a
/// player drives them from the title.</summary>
public class MapJobTests
{
	// A returning player lands on Home and closes its login bonus and news.
	static void ToHome(GameRun game)
	{
		game.ToHome();
		game.Do("send StateLoginBonus.TouchEvent", "send StateLoginBonus.destroy", "wait 1",
			"send StateDialogWebView.OkButtonEvent", "send StateDialogWebView.destroy");
	}

	// ... and opens the map (footer Home).
	static string ToMap(GameRun game)
	{
		ToHome(game);
		return game.Do("send StateFooter.HomeButtonEvent", "wait 5", "screen");
	}

	static MapCharacter[] Characters()
	{
		return EngineLoop.FindObjectsOfType(typeof(MapCharacter)).Cast<MapCharacter>().ToArray();
	}

	// Taps the map's character of that location; returns the screen.
	static string Tap(GameRun game, int locationId)
	{
		int n = Array.FindIndex(Characters(), c => c.locationId == locationId) + 1;
		return game.Do("send MapCharacter#" + n + ".OnMapCharacterPressEvent", "wait 1", "screen");
	}

	// The data are input: a test changes its copy of a reply before the game asks for it.
	static void Edit(GameRun game, string endPoint, Action<JObject> edit)
	{
		string file = Path.Combine(game.ServerData, endPoint + ".json");
		JObject json = JObject.Parse(File.ReadAllText(file));
		edit(json);
		File.WriteAllText(file, json.ToString());
	}

	// One value from the game's database: "select ... as v from ...".
	static string Db(string sql)
	{
		var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
		return db.ExecuteQuery(sql).Rows[0]["v"].ToString();
	}

	static long Now()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	// A player whose stamina is down to 2 now (home_start says so).
	static void LowStamina(GameRun game, int crystals)
	{
		Edit(game, "home_start", d =>
		{
			d["user_map"]["last_stamina"] = 2;
			d["user_map"]["stamina_updated_at"] = Now();
			d["user_map"]["crystal"] = 0;
			d["user_map"]["crystal_free"] = crystals;
		});
	}

	// The quest at that location is started from the map; the battle and its result screen (the
	// battle's jobs) end by loading the master challenge, as StateQuestResult does.
	static string ToQuestGod(GameRun game, int locationId)
	{
		ToMap(game);
		Tap(game, locationId);
		game.Do("send StateQuestConfirm.OkButtonEvent", "send StateQuestConfirmDeck.OkButtonEvent", "wait 2", "send StateQuestConfirmDeck.destroy");
		FadeManager.Instance.LoadLevel(State.GameState.QuestGod, 0.5f);
		return game.Do("wait 3", "screen");
	}

	// J15: the map asks map_start for the spots around the player (the map image comes first);
	// the near characters can be tapped, a far one is greyed and says so; the subspecies of the
	// draw shows its countdown.
	[Fact]
	public void MapShowsTheCharactersAroundThePlayer()
	{
		using (var game = new GameRun())
		{
			Edit(game, "master_data", d => d["master_constants"]["subspecies_weight"]["value"] = 100);
			string screen = ToMap(game);
			Assert.StartsWith("state: Map", screen);
			Assert.Matches("StateMap.subspeciesRemainTimeLabel: 00 : (30 : 00|29 : [0-5][0-9])", screen);
			GameServer.Request mapStart = game.Server.Requests.Last();
			Assert.Equal("map_start", mapStart.EndPoint);
			Assert.Equal("35.6812", mapStart.Fields["latitude"]);
			Assert.Contains(game.Server.Requests, r => r.Path == "/maps/api/staticmap");

			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Characters().Select(c => c.locationId));
			Assert.Equal(new[] { 1 }, Characters().Where(c => c.IsSubspecies).Select(c => c.locationId));
			Assert.Equal(new[] { 5 }, Characters().Where(c => !c.IsInRange).Select(c => c.locationId));
			Assert.Equal(0.2f, Characters().Last().characterSprite.color.r);
			Assert.Equal("6", Db("select count(*) as v from master_location"));
			Assert.Equal(1, LocalData.Instance.GetSubspeciesTime().locationId);

			screen = Tap(game, 5);
			Assert.Contains("StateDialog.message: この場所に近づくと\\nおでかけに行けるよ！", screen);
			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy");
			Assert.True(StateMap.Instance.isTappable);
		}
	}

	// South of the equator and west of Greenwich, the device's position is the player's, not the
	// default one: map_start sends it and the map image is centred on it.
	[Fact]
	public void NegativeCoordinatesAreThePlayersPosition()
	{
		using (var game = new GameRun("-22.9068,-43.1729"))
		{
			ToMap(game);
			GameServer.Request mapStart = game.Server.Requests.Last(r => r.EndPoint == "map_start");
			Assert.Equal("-22.9068", mapStart.Fields["latitude"]);
			Assert.Equal("-43.1729", mapStart.Fields["longitude"]);
			GameServer.Request map = game.Server.Requests.First(r => r.Path == "/maps/api/staticmap");
			Assert.StartsWith("center=-22.9068,-43.1729&", map.Query);
		}
	}

	// J16: a near character opens its quest; the player picks team 2 and goes; quest_start
	// starts the quest.
	[Fact]
	public void PlayerStartsAQuestFromTheMap()
	{
		using (var game = new GameRun())
		{
			ToMap(game);
			string screen = Tap(game, 3);
			Assert.Contains("StateQuestConfirm.questName: お堀ばたのたたかい", screen);
			Assert.Contains("StateQuestConfirm.godNameLabel: おほりのぬし", screen);

			screen = game.Do("send StateQuestConfirm.OkButtonEvent", "send StateQuestConfirmDeck.RightButtonEvent", "screen");
			Assert.Contains("StateQuestConfirmDeck.deckLabel: チーム 2 / 5", screen);
			Assert.Contains("StateQuestConfirmDeck.costLabel: 15 / 34", screen);

			screen = game.Do("send StateQuestConfirmDeck.OkButtonEvent", "wait 2", "screen");
			Assert.StartsWith("state: Quest", screen);
			GameServer.Request start = game.Server.Requests.Last(r => r.EndPoint != null);
			Assert.Equal("quest_start", start.EndPoint);
			Assert.Equal(new[] { "2", "3", "3" }, new[] { start.Fields["deck_id"], start.Fields["location_id"], start.Fields["quest_id"] });
			Assert.Equal("15", Db("select last_stamina as v from user_map"));
		}
	}

	// J17: the quest costs more stamina than is left; one crystal refills it (stamina_save, once
	// however often Yes is tapped) and the player presses OK again.
	[Fact]
	public void PlayerRefillsStaminaWithACrystal()
	{
		using (var game = new GameRun())
		{
			LowStamina(game, 12);
			ToMap(game);
			string screen = Tap(game, 3);
			Assert.Contains("StateHeader.staminaLabel: 2 / 34", screen);
			Assert.Contains("StateQuestConfirm.staminaLabel: [CD5962]8[-]", screen);

			screen = game.Do("send StateQuestConfirm.OkButtonEvent", "screen");
			Assert.Contains("StateDialogYesNo.message: クリスタル１個で\\nスタミナを回復する？\\n\\n2 → 34", screen);
			screen = game.Do("send StateDialogYesNo.OkButtonEvent", "send StateDialogYesNo.OkButtonEvent", "send StateDialogYesNo.destroy", "wait 1", "screen");
			Assert.Equal("stamina_save", game.Calls().Last());
			Assert.Single(game.Calls(), call => call == "stamina_save");
			Assert.Contains("StateDialog.message: スタミナ回復！", screen);
			Assert.Contains("StateHeader.staminaLabel: 34 / 34", screen);
			Assert.Equal("11", Db("select crystal_free as v from user_map"));

			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateQuestConfirm.OkButtonEvent", "screen");
			Assert.Contains("StateQuestConfirmDeck.deckLabel: チーム 1 / 5", screen);
		}
	}

	// J24: the subspecies of the draw (the data make the draw certain) opens its own team
	// choice; quest_subspecies_start starts it, and the subspecies' time is used up.
	[Fact]
	public void PlayerStartsASubspeciesQuest()
	{
		using (var game = new GameRun())
		{
			Edit(game, "master_data", d => d["master_constants"]["subspecies_weight"]["value"] = 100);
			ToMap(game);
			string screen = Tap(game, 1);
			Assert.Contains("StateQuestConfirmDeck.deckLabel: チーム 1 / 5", screen);
			Assert.DoesNotContain("StateQuestConfirm.", screen);

			screen = game.Do("send StateQuestConfirmDeck.OkButtonEvent", "wait 2", "screen");
			Assert.StartsWith("state: Quest", screen);
			GameServer.Request start = game.Server.Requests.Last(r => r.EndPoint != null);
			Assert.Equal("quest_subspecies_start", start.EndPoint);
			Assert.Equal(new[] { "1", "1", "1" }, new[] { start.Fields["deck_id"], start.Fields["location_id"], start.Fields["quest_id"] });
			Assert.True(MasterQuestListModel.Instance.IsSubspecies);
			Assert.InRange(LocalData.Instance.GetSubspeciesTime().time, Now() - 1802, Now() - 1799);
		}
	}

	// J25: Home's event menu lists the travels in schedule; a travel shows its quests, one opens
	// the quest at the travel's place; quest_travel_start starts it.
	[Fact]
	public void PlayerStartsATravelQuestFromHome()
	{
		using (var game = new GameRun())
		{
			ToHome(game);
			string screen = game.Do("send StateHomeBar.EventButtonEvent", "send StateHomeBar.TravelButtonEvent", "send TravelParent#1.PressEvent", "screen");
			Assert.Contains("TravelChild.questLabel: 港町のりょこう", screen);
			Assert.Equal(StateHomeBar.TravelSubState.Children, StateHomeBar.Instance.travelSubState);

			screen = game.Do("send TravelChild.PressEvent", "wait 1", "screen");
			Assert.Contains("StateQuestConfirm.locationName: 北の港町の", screen);
			Assert.Contains("StateQuestConfirm.timeRecordLabel: 00 : 02 : 20", screen);

			screen = game.Do("send StateQuestConfirm.OkButtonEvent", "send StateQuestConfirmDeck.OkButtonEvent", "wait 2", "screen");
			Assert.StartsWith("state: Quest", screen);
			GameServer.Request start = game.Server.Requests.Last(r => r.EndPoint != null);
			Assert.Equal("quest_travel_start", start.EndPoint);
			Assert.Equal(new[] { "1", "1", "10" }, new[] { start.Fields["deck_id"], start.Fields["travel_id"], start.Fields["quest_id"] });
			Assert.Equal(1, MasterTravelListModel.Instance.stockMasterTravelModel.travelId);
		}
	}

	// J23: at a place where the player is master, two more markers are bet; quest_god says
	// success and the remaining markers go from 5 to 7; back to the map.
	[Fact]
	public void PlayerBetsMarkersOnTheMasterChallenge()
	{
		using (var game = new GameRun())
		{
			string screen = ToQuestGod(game, 1);
			Assert.StartsWith("state: QuestGod", screen);
			Assert.Contains("StateQuestGod.locationLabel: 赤れんがの駅舎", screen);
			Assert.Contains("StateQuestGod.stateIncreaseDefaultAmountLabel: + 3", screen);
			Assert.Contains("StateQuestGod.stateIncreaseTotalScoreLabel: 38400", screen);

			screen = game.Do("send StateQuestGod.PlusPressEvent", "send StateQuestGod.PlusPressEvent", "screen");
			Assert.Contains("StateQuestGod.stateIncreaseTotalScoreLabel: 64000", screen);

			screen = game.Do("send StateQuestGod.ChallengePressEvent", "wait 1", "screen");
			GameServer.Request bet = game.Server.Requests.Last(r => r.EndPoint != null);
			Assert.Equal("quest_god", bet.EndPoint);
			Assert.Equal(new[] { "1700000000", "1", "1", "2" }, new[] { bet.Fields["quest_god_last_updated_at"], bet.Fields["location_id"], bet.Fields["quest_id"], bet.Fields["marker"] });
			Assert.Contains("StateDialogQuestGodResult.title: のこりマーカー", screen);
			Assert.Contains("StateDialogQuestGodResult.messageBefore: 5", screen);
			Assert.Contains("StateDialogQuestGodResult.messageAfter: 7", screen);
			Assert.Contains("StateHeader.markerAmountLabel: 22", screen);
			Assert.Equal("22", Db("select marker as v from user_map"));

			screen = game.Do("send StateDialogQuestGodResult.OkButtonEvent", "send StateDialogQuestGodResult.destroy", "wait 3", "screen");
			Assert.StartsWith("state: Map", screen);
		}
	}

	// J23: a bet of no marker is refused; "retry" (the master changed) reloads the challenge;
	// "failure" shows the lose dialog and returns to the map.
	[Fact]
	public void MasterChallengeRefusesNoBetAndShowsRetryAndFailure()
	{
		using (var game = new GameRun())
		{
			string screen = ToQuestGod(game, 3);
			Assert.Contains("StateQuestGod.stateChallengeGodNameLabel: おほりのぬし", screen);
			screen = game.Do("send StateQuestGod.ChallengePressEvent", "screen");
			Assert.Contains("StateDialog.message: マーカー数を決めてね", screen);
			Assert.NotEqual("quest_god", game.Calls().Last());

			game.Reply("quest_god", "{\"result\":\"retry\"}");
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateQuestGod.PlusPressEvent",
				"send StateQuestGod.ChallengePressEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: マスターが変わったから\\nもう一度読み込むよ", screen);

			game.Reply("quest_god", "{\"result\":\"failure\"}");
			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateQuestGod.ChallengePressEvent", "wait 1");
			Assert.Equal(new[] { "quest_god", "quest_god" }, game.Calls().Skip(game.Calls().Length - 2));
			Assert.Equal("failure", StateDialogQuestGodResult.Instance.musicName);
			screen = game.Do("send StateDialogQuestGodResult.OkButtonEvent", "send StateDialogQuestGodResult.destroy", "wait 3", "screen");
			Assert.StartsWith("state: Map", screen);
		}
	}

	// The quest condition: a character out of its schedule (quest 4) or, in the rain, a sunny-day
	// one (quest 2) is not on the map; a rain-only one (quest 3) is, but when the weather turns
	// sunny (the stamina refill's reply says so) its start is refused.
	[Fact]
	public void QuestConditionHidesACharacterAndRefusesItsStart()
	{
		using (var game = new GameRun())
		{
			Edit(game, "master_data", d =>
			{
				d["master_quest"]["2"]["weather_rainy"] = 0;
				d["master_quest"]["3"]["weather_sunny"] = 0;
				d["master_quest"]["4"]["close_at"] = 1600000000;
			});
			Edit(game, "map_start", d => d["weather_id"] = "3");
			Edit(game, "stamina_save", d => d["weather_id"] = "1");
			LowStamina(game, 12);
			ToMap(game);
			Assert.Equal(new[] { 1, 3, 5 }, Characters().Select(c => c.locationId));

			Tap(game, 3);
			game.Do("send StateQuestConfirm.OkButtonEvent", "send StateDialogYesNo.OkButtonEvent", "send StateDialogYesNo.destroy", "wait 1",
				"send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateQuestConfirm.OkButtonEvent");
			string screen = game.Do("send StateQuestConfirmDeck.OkButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: キャラクターがいなくなってしまったよ\\nマップを読み込み直してね！", screen);
			Assert.Equal("stamina_save", game.Calls().Last());
		}
	}

	// Stamina: a quest that costs more than the maximum asks for a higher rank; one that costs
	// more than is left, with no crystal, points to the shop; nothing is sent.
	[Fact]
	public void StaminaRefusesAQuestBeyondTheMaximumOrWithoutCrystals()
	{
		using (var game = new GameRun())
		{
			Edit(game, "master_data", d => d["master_quest"]["3"]["stamina"] = 35);
			LowStamina(game, 0);
			ToMap(game);
			Tap(game, 3);
			string screen = game.Do("send StateQuestConfirm.OkButtonEvent", "screen");
			Assert.Contains("StateDialog.message: おでかけでランクを上げて\\nスタミナ最大値を増やそう！", screen);

			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateQuestConfirm.BackButtonEvent", "send StateQuestConfirm.destroy");
			Tap(game, 2);
			screen = game.Do("send StateQuestConfirm.OkButtonEvent", "screen");
			Assert.Contains("StateDialog.message: クリスタルがあるとスタミナを回復できるよ！\\nおみせで手に入れよう！", screen);
			Assert.Equal("map_start", game.Calls().Last());
		}
	}

	// Team cost: every team must fit the rank's cost (rank 1: 30); team 1 fits, but team 2
	// (32) does not, so the start is refused.
	[Fact]
	public void TeamCostOverTheRankRefusesTheStart()
	{
		using (var game = new GameRun())
		{
			Edit(game, "home_start", d =>
			{
				d["user_map"]["rank"] = 1;
				d["user_character"]["9"] = JObject.FromObject(new { stock_id = 9, character_id = 35, level = 1, exp = 0, hp = 400, attack = 90, time = 8,
					heal = 30, skill_id = 7, skill_level = 1, is_locked = false, is_subspecies = false });
				d["user_deck"]["2"] = JObject.FromObject(new { deck_id = 2, stock_id1 = 9, stock_id2 = 7, stock_id3 = 5, stock_id4 = 6 });
			});
			ToMap(game);
			Tap(game, 3);
			string screen = game.Do("send StateQuestConfirm.OkButtonEvent", "screen");
			Assert.Contains("StateQuestConfirmDeck.costLabel: 13 / 30", screen);
			Assert.Contains("StateQuestConfirmDeck.costLabel: 32 / 30", game.Do("send StateQuestConfirmDeck.RightButtonEvent", "screen"));

			screen = game.Do("send StateQuestConfirmDeck.LeftButtonEvent", "send StateQuestConfirmDeck.OkButtonEvent", "screen");
			Assert.Contains("StateDialog.message: コストオーバーしているチームがあるよ", screen);
			Assert.Equal("map_start", game.Calls().Last());
		}
	}

	// The subspecies' time (appear time 1 s here) runs out while it is on the map: the tap says
	// it has gone; the map loaded again within the interval has none.
	[Fact]
	public void ExpiredSubspeciesSaysItHasGone()
	{
		using (var game = new GameRun())
		{
			Edit(game, "master_data", d =>
			{
				d["master_constants"]["subspecies_weight"]["value"] = 100;
				d["master_constants"]["subspecies_appear_time"]["value"] = 1;
			});
			ToMap(game);
			Assert.True(Characters().First().IsSubspecies);
			while (Now() <= StateMap.Instance.subspeciesStartTime + 1)
				System.Threading.Thread.Sleep(100);

			string screen = Tap(game, 1);
			Assert.Contains("StateMap.subspeciesRemainTimeLabel: 00 : 00 : 00", screen);
			Assert.Contains("StateDialog.message: キャラがいなくなってしまったよ\\nマップを読み込み直してね！", screen);

			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 1", "screen");
			Assert.DoesNotContain("StateQuestConfirm", screen);
			Assert.True(StateMap.Instance.isTappable);
			game.Do("send StateFooter.HomeButtonEvent", "wait 5");
			Assert.DoesNotContain(Characters(), c => c.IsSubspecies);
		}
	}

	// The travel schedule: a travel not yet open is not listed; one that closes while the player
	// chooses is refused at the start; with none open the menu says so.
	[Fact]
	public void TravelScheduleIsCheckedAtTheListAndAtTheStart()
	{
		using (var game = new GameRun())
		{
			long closeAt = Now() + 8;
			Edit(game, "master_data", d =>
			{
				d["master_travel"]["1"]["open_at"] = 4102358000L;
				d["master_travel"]["2"]["close_at"] = closeAt;
			});
			ToHome(game);
			string screen = game.Do("send StateHomeBar.EventButtonEvent", "send StateHomeBar.TravelButtonEvent", "send TravelParent#1.PressEvent", "screen");
			Assert.Contains("TravelChild.questLabel: 南の島のりょこう", screen);

			game.Do("send TravelChild.PressEvent", "wait 1", "send StateQuestConfirm.OkButtonEvent");
			while (Now() <= closeAt)
				System.Threading.Thread.Sleep(100);
			screen = game.Do("send StateQuestConfirmDeck.OkButtonEvent", "screen");
			Assert.Contains("StateDialog.message: キャラクターがいなくなってしまったよ\\nマップを読み込み直してね！", screen);
			Assert.Equal("home_start", game.Calls().Last());

			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateQuestConfirmDeck.BackButtonEvent",
				"send StateQuestConfirm.BackButtonEvent", "send StateQuestConfirm.destroy", "send StateHomeBar.TravelBackEvent");
			screen = game.Do("send StateHomeBar.TravelButtonEvent", "screen");
			Assert.Contains("StateDialog.message: 次回のりょこうをお楽しみに！", screen);
		}
	}
}
