using System.IO;
using System.Linq;
using Garveto;
using UnityEngine;
using Xunit;

/// <summary>The user info jobs (gaps/jobs.md J46-J50) from the start, as a player drives them.</summary>
public class UserInfoJobTests
{
	// The returning player opens the user info page from the header's name; the title that
	// user_info_start's mission brings is shown first and closed.
	static string ToUserInfo(GameRun game)
	{
		game.ToHome();
		return game.Do("send StateHeader.NameButtonEvent", "wait 3", "send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "screen");
	}

	// The player the data ship, without a name yet.
	static void Nameless(GameRun game)
	{
		string homeStart = File.ReadAllText(Path.Combine(game.ServerData, "home_start.json"));
		game.Reply("home_start", homeStart.Replace("\"name\": \"たびびと\"", "\"name\": \"\""));
	}

	// J46: a player without a name taps the header's name, types one and sends it; the popup
	// closes and the user info page opens under the new name.
	[Fact]
	public void NamelessPlayerSetsANameFromTheHeader()
	{
		using (var game = new GameRun())
		{
			Nameless(game);
			string nameSave = File.ReadAllText(Path.Combine(game.ServerData, "name_save.json"));
			game.Reply("name_save", nameSave.Replace("たびびと", "ぼうけんか"));
			Assert.Contains("StateHeader.nameLabel: ユーザーじょうほう", game.ToHome());
			Assert.Contains("StateName.nameLabel: ---------", game.Do("send StateHeader.NameButtonEvent", "screen"));

			string screen = game.Do("type StateName.input ぼうけんか", "send StateName.OkButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: 名前を変更したよ", screen);
			Assert.Equal("ぼうけんか", game.Server.Requests.Last().Fields["name"]);

			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateName.destroy", "wait 3", "screen");
			Assert.StartsWith("state: UserInfo", screen);
			Assert.Contains("StateHeader.nameLabel: ぼうけんか", screen);
			Assert.Contains("StateUserInfo.topLabel: ぼうけんかのじょうほう", screen);
			Assert.Equal(new[] { "name_save", "user_info_start" }, game.Calls().Skip(3));
			Assert.Equal("ぼうけんか", UserMapModel.Instance.Get(true).name);
		}
	}

	// J46 rules: no text (the placeholder or nothing) sends nothing, and a name with a word of
	// the filter is refused with a message; the player who gives up stays without a name.
	[Fact]
	public void AnEmptyNameOrARefusedWordIsNotSent()
	{
		using (var game = new GameRun())
		{
			Nameless(game);
			game.ToHome();
			game.Do("send StateHeader.NameButtonEvent", "send StateName.OkButtonEvent", "type StateName.input", "send StateName.OkButtonEvent");
			Assert.DoesNotContain("StateDialog.message", game.Screen());

			foreach (string word in new[] { "from", "insert", "delete", "update" })
			{
				string screen = game.Do("type StateName.input my" + word, "send StateName.OkButtonEvent", "screen");
				Assert.Contains("StateDialog.message: 使用できない文字が含まれているよ", screen);
				game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy");
			}

			string after = game.Do("send StateName.CancelButtonEvent", "send StateName.destroy", "wait 1", "screen");
			Assert.StartsWith("state: Home", after);
			Assert.Contains("StateHeader.nameLabel: ユーザーじょうほう", after);
			Assert.Contains("StateHeader.nameNoButtonLabel: No Name", after);
			Assert.Equal(new[] { "transfer_save", "master_data_version", "home_start" }, game.Calls());
			Assert.Equal("", UserMapModel.Instance.Get(true).name);
		}
	}

	// J47: the user info page shows the player's masters, library and next missions, with the
	// title a mission brought; its help button opens the how-to-play dialog.
	[Fact]
	public void UserInfoPageAndItsHowToPlay()
	{
		using (var game = new GameRun())
		{
			game.ToHome();
			string screen = game.Do("send StateHeader.NameButtonEvent", "wait 3", "screen");
			Assert.StartsWith("state: UserInfo", screen);
			Assert.Contains("StateUserInfo.topLabel: たびびとのじょうほう", screen);
			Assert.Contains("StateUserInfo.libraryCountLabel: 7", screen);
			Assert.Contains("StateUserInfo.nextGodMissionLabel: Next... 3 マスター", screen);
			Assert.Contains("StateUserInfo.nextLibraryMissionLabel: Next... 10 種類", screen);
			Assert.Contains("StateDialogGet.message: 1カ所のマスターになった\\nのしょうごうを手に入れた！", screen);
			Assert.Equal("user_info_start", game.Calls().Last());
			Assert.Equal(3, UserTitleListModel.Instance.GetAll().Count);

			// The title is told once: closing the dialog clears the mission kept for it.
			game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "send StateUserInfo.HelpButtonEvent");
			Assert.Equal(0, MasterMissionListModel.Instance.stockMasterMissionModel.missionId);
			Assert.Equal("UIDialogHowToPlay(Clone)", Commands.Find("StateDialog").gameObject.name);
			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy");
			Assert.Null(Commands.Find("StateDialog"));
			// Closed, it can be opened again.
			game.Do("send StateUserInfo.HelpButtonEvent");
			Assert.NotNull(Commands.Find("StateDialog"));
		}
	}

	// J48: the player picks a title from the list; the page shows it, it is kept, and the
	// ranking started later sends it.
	[Fact]
	public void ChosenTitleIsShownKeptAndSent()
	{
		using (var game = new GameRun())
		{
			Assert.Contains("StateUserInfo.titleLabel: しょうごうをえらんでね", ToUserInfo(game));
			string screen = game.Do("send StateUserInfo.TitleButtonEvent", "wait 1", "screen");
			Assert.Contains("TitleListItem.titleLabel: かけだしトレーナー", screen);
			Assert.Contains("TitleListItem.conditionLabel: 1カ所のマスターになった", screen);

			screen = game.Do("send TitleListItem#2.PressStartEvent", "send TitleListItem#2.PressEndEvent", "send StateDialogTitleList.destroy", "wait 1", "screen");
			Assert.Contains("StateUserInfo.titleLabel: マスター見習い", screen);
			Assert.DoesNotContain("TitleListItem", screen);
			Assert.Equal(2, LocalData.Instance.GetTitleId());

			game.Do("send StateHeader.HomeButtonEvent", "wait 3", "send StateHomeBar.RankingDetailButtonEvent", "wait 3");
			Assert.Equal("ranking_start", game.Calls().Last());
			Assert.Equal("2", game.Server.Requests.Last().Fields["title_id"]);
		}
	}

	// J49: from the user info page to the masters: the area, its prefecture, the list of
	// places, the detail of a ready egg, which hatches and goes to the post box.
	[Fact]
	public void ReadyEggHatchesFromTheMasterList()
	{
		using (var game = new GameRun())
		{
			ToUserInfo(game);
			string screen = game.Do("send StateUserInfo.GodButtonEvent", "wait 2", "screen");
			Assert.StartsWith("state: God", screen);
			Assert.Contains("Area.areaLabel: かんとう", screen);
			Assert.Contains("Area.godFinishCountLabel: 1", screen);

			screen = game.Do("send Area.PressEvent", "wait 2", "send Prefecture.PressEvent", "wait 2", "screen");
			Assert.Contains("StateGod.locationTitleLabel: かんとう > 東京都", screen);
			Assert.Contains("StateGod.locationLabel1: 赤れんがの駅舎", screen);

			screen = game.Do("send StateGod.List1ButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogGodDetail.locationLabel: 赤れんがの駅舎マスター", screen);
			Assert.Contains("StateDialogGodDetail.remainTimeLabel: 0秒", screen);

			screen = game.Do("send StateDialogGodDetail.OkButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogGodGet.messageLabel: タマゴが ふか したよ！\\nポストに送られたみたい", screen);
			var request = game.Server.Requests.Last();
			Assert.Equal("user_info_save", request.EndPoint);
			Assert.Equal("1", request.Fields["location_id"]);
			Assert.Equal("1", request.Fields["quest_id"]);
			Assert.True(UserGodListModel.Instance.Get(1, 1).isGot);
			Assert.True(UserPresentListModel.Instance.GetAll().ContainsKey(8));

			screen = game.Do("send StateDialogGodGet.OkButtonEvent", "send StateDialogGodGet.destroy", "wait 1", "screen");
			Assert.StartsWith("state: God", screen);
			Assert.DoesNotContain("StateDialogGodDetail", screen);
		}
	}

	// J49, failure: another player took the master before it hatched; the player is sent to
	// the map.
	[Fact]
	public void MasterLostBeforeHatchingSendsThePlayerToTheMap()
	{
		using (var game = new GameRun())
		{
			game.Reply("user_info_save", "{\"result\":\"failure\"}");
			ToUserInfo(game);
			string screen = game.Do("send StateUserInfo.GodButtonEvent", "wait 2", "send Area.PressEvent", "wait 2", "send Prefecture.PressEvent", "wait 2",
				"send StateGod.List1ButtonEvent", "wait 1", "send StateDialogGodDetail.OkButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: ふか する前に\\nマスターをうばわれた・・・\\nもう一度おでかけしよう！", screen);

			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 5", "screen");
			Assert.StartsWith("state: Map", screen);
			Assert.False(UserGodListModel.Instance.Get(1, 1).isGot);
		}
	}

	// The player taps the guide that many times; returns the screen.
	internal static string TapGuide(GameRun game, int times)
	{
		for (int i = 0; i < times; i++)
			game.Do("send StateGuide.TapEvent", "wait 1");
		return game.Screen();
	}

	// The hatch timer: an egg is ready once its last update plus the quest's reward time has
	// passed; before that there is no badge, the time left shows and there is no OK button; a
	// hatched egg says so.
	[Fact]
	public void EggHatchesOnlyWhenItsTimeHasPassed()
	{
		using (var game = new GameRun())
		{
			string userInfoStart = File.ReadAllText(Path.Combine(game.ServerData, "user_info_start.json"));
			long oneMinuteAgo = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
			game.Reply("user_info_start", userInfoStart.Replace("1700000000", oneMinuteAgo.ToString()));
			ToUserInfo(game);
			string screen = game.Do("send StateUserInfo.GodButtonEvent", "wait 2", "screen");
			Assert.Contains("Area.godCountLabel: 2", screen);
			Assert.DoesNotContain("Area.godFinishCountLabel", screen);

			// Quest 1 hatches 3600 s after the last update: 59 minutes are left.
			screen = game.Do("send Area.PressEvent", "wait 2", "send Prefecture.PressEvent", "wait 2", "send StateGod.List1ButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogGodDetail.remainTimeLabel: 59分", screen);
			Assert.False(StateDialogGodDetail.Instance.OKButton.activeSelf);

			// The hatched egg of 丸の内の並木道 (row 2: hatched eggs come last).
			screen = game.Do("send StateDialogGodDetail.BackButtonEvent", "send StateDialogGodDetail.destroy", "send StateGod.List2ButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogGodDetail.remainTimeLabel: --", screen);
			screen = game.Do("send StateDialogGodDetail.OkButtonEvent", "screen");
			Assert.Contains("StateDialog.message: すでに ふか したよ！", screen);
			Assert.DoesNotContain("user_info_save", game.Calls());
		}
	}

	static string Egg(int location, int quest)
	{
		return "\"" + location + "_" + quest + "\":{\"location_id\":" + location + ",\"quest_id\":" + quest
			+ ",\"total_score\":100,\"marker\":1,\"remain_marker\":1,\"is_got\":0,\"last_updated_at\":1700000000}";
	}

	static string Place(int location, string name, int area, int prefecture)
	{
		return "\"" + location + "\":{\"location_id\":" + location + ",\"name\":\"" + name + "\",\"latitude\":35.0,\"longitude\":135.0,\"quest_id\":"
			+ location + ",\"area_id\":" + area + ",\"prefectures_id\":" + prefecture + "}";
	}

	// Area and prefecture grouping: eggs are counted per area, then per prefecture of the area
	// chosen, and the list holds that prefecture's places; back steps up one level at a time.
	[Fact]
	public void EggsAreGroupedByAreaThenPrefecture()
	{
		using (var game = new GameRun())
		{
			game.Reply("user_info_start", "{\"user_god\":{" + Egg(1, 1) + "," + Egg(2, 2) + "," + Egg(6, 6) + "," + Egg(7, 7) + "},"
				+ "\"master_location\":{" + Place(1, "赤れんがの駅舎", 1, 13) + "," + Place(2, "丸の内の並木道", 1, 13) + ","
				+ Place(6, "みなとの丘", 1, 14) + "," + Place(7, "運河のほとり", 2, 27) + "}}");
			game.ToHome();
			string screen = game.Do("send StateHeader.NameButtonEvent", "wait 3", "send StateUserInfo.GodButtonEvent", "wait 2", "screen");
			Assert.Contains("Area.areaLabel: かんとう\nArea.godCountLabel: 3", screen.Replace("\r", ""));
			Assert.Contains("Area.areaLabel: きんき\nArea.godCountLabel: 1", screen.Replace("\r", ""));

			screen = game.Do("send Area.PressEvent", "wait 2", "screen");
			Assert.Contains("StateGod.locationTitleLabel: かんとう", screen);
			Assert.Contains("Prefecture.prefectureLabel: 東京都\nPrefecture.godCountLabel: 2", screen.Replace("\r", ""));
			Assert.Contains("Prefecture.prefectureLabel: 神奈川県\nPrefecture.godCountLabel: 1", screen.Replace("\r", ""));
			Assert.DoesNotContain("大阪府", screen);

			screen = game.Do("send Prefecture#2.PressEvent", "wait 2", "screen");
			Assert.Contains("StateGod.locationTitleLabel: かんとう > 神奈川県", screen);
			Assert.Contains("StateGod.locationLabel1: みなとの丘", screen);
			Assert.Contains("StateGod.pageLabel: 1 / 1", screen);
			Assert.DoesNotContain("StateGod.locationLabel2", screen);

			screen = game.Do("send StateGod.BackPressEvent", "wait 2", "screen");
			Assert.Contains("Prefecture.prefectureLabel: 東京都", screen);
			screen = game.Do("send StateGod.BackPressEvent", "wait 2", "send StateGod.BackPressEvent", "wait 2", "screen");
			Assert.StartsWith("state: UserInfo", screen);
		}
	}

	// J50: the player shares the master info through Twitter and gets the day's bonus; a
	// second share the same day is told that the bonus was already given.
	[Fact]
	public void SharingGivesTheDailyBonusOnce()
	{
		using (var game = new GameRun())
		{
			ToUserInfo(game);
			string screen = game.Do("send StateUserInfoSNS.TwitterPressEvent", "wait 1", "screen");
			Assert.Contains("StateDialogGet.message: シェアボーナスゲット！", screen);
			Assert.Contains("StateDialogGet.amountLabel: 300", screen);
			Assert.Equal("user_info_share", game.Calls().Last());
			Assert.False(File.Exists(Path.Combine(game.DataDir, "master.png")));

			game.Reply("user_info_share", "{\"result\":{\"result\":false,\"type\":3,\"amount\":0}}");
			screen = game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "send StateUserInfoSNS.TwitterPressEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: 今日はすでにプレゼントをもらったよ！", screen);
			Assert.DoesNotContain("StateDialogGet", screen);
		}
	}
}
