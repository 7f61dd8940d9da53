using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Garveto;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The crane (search) jobs (gaps/jobs.md J42-J45) from the start, as a player drives them.</summary>
public class CraneJobTests
{
	// A returning player on Home closes the login bonus and the news, taps the footer's crane and
	// reads the two hints of the first visit. Returns the crane screen.
	static string ToCrane(GameRun game)
	{
		game.ToHome();
		return game.Do("send StateLoginBonus.TouchEvent", "send StateLoginBonus.destroy", "wait 1",
			"send StateDialogWebView.OkButtonEvent", "wait 1", "send StateFooter.SearchEvent", "wait 3",
			"send StateGuide.TapEvent", "send StateGuide.TapEvent", "wait 1", "screen");
	}

	// Changes one value of a stored reply (the data are input).
	static void Edit(GameRun game, string endPoint, string from, string to)
	{
		string text = File.ReadAllText(Path.Combine(game.ServerData, endPoint + ".json"));
		Assert.Contains(from, text);
		game.Reply(endPoint, text.Replace(from, to));
	}

	// Closes a one-button dialog as the player's tap and the end of its closing clip do.
	static readonly string[] CloseDialog = { "send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 1" };

	// Goes on to the next character of a result (passing by the skill panel) and shows the screen.
	static readonly string[] NextCharacter = { "send StateSearchResult.PressEvent", "send StateSearchResult.SkillCancelEvent", "send StateSearchResult.PressEvent", "wait 4", "screen" };

	static string[] SearchSaves(GameRun game)
	{
		return game.Server.Requests.Where(r => r.EndPoint == "search_save").Select(r => r.Fields["search_id"] + " " + r.Fields["button_position"]).ToArray();
	}

	// J42: the mile crane's one play; search_save draws, the crane plays and the result screen
	// shows the first character; the player's miles, draw count and characters are stored.
	[Fact]
	public void MileCraneDrawLeadsToTheResult()
	{
		using (var game = new GameRun())
		{
			string screen = ToCrane(game);
			Assert.StartsWith("state: Search", screen);
			Assert.Contains("StateSearch.titleLabel: マイルクレーン", screen);
			Assert.Contains("StateSearch.upperAmountLabel: × 100", screen);
			Assert.DoesNotContain("StateGuide", screen);
			Assert.True(LocalData.Instance.GetTutorialSearch());

			game.Do("send StateSearch.UpperButtonEvent", "wait 2");
			Assert.Equal(new[] { "1 upper" }, SearchSaves(game));
			Assert.Equal(3800, UserMapModel.Instance.Get().point);
			Assert.Equal(4, UserSearchListModel.Instance.Get(1).drawCount);
			Assert.Equal(11, UserCharacterListModel.Instance.GetAll().Count);

			screen = game.Do("send StateSearch.CraneAnimationEndEvent", "wait 4", "screen");
			Assert.StartsWith("state: SearchResult", screen);
			Assert.Contains("StateSearchResult.nameLabel: ヨルノコ", screen);
			Assert.Contains("StateSearchResult.skillNameLabel: やみのかず", screen);
		}
	}

	// J43: the recommended characters of the mile crane, one after the other; OK closes the
	// dialog and the crane can be played again.
	[Fact]
	public void RecommendedCharactersShowTheirSkills()
	{
		using (var game = new GameRun())
		{
			ToCrane(game);
			string screen = game.Do("send StateSearch.RecommendButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogSearchRecommend.skillLabel: やみのかず", screen);
			screen = game.Do("send StateDialogSearchRecommend.RightArrowPressEvent", "screen");
			Assert.Contains("StateDialogSearchRecommend.skillLabel: いなずまぬり", screen);
			Assert.Contains("StateDialogSearchRecommend.descriptionLabel: ブロック5こを雷タイプにかえる", screen);

			// While the dialog is open the crane does not play.
			game.Do("send StateSearch.UpperButtonEvent");
			Assert.Empty(SearchSaves(game));

			screen = game.Do("send StateDialogSearchRecommend.OkButtonEvent", "send StateDialogSearchRecommend.destroy", "wait 1", "screen");
			Assert.DoesNotContain("StateDialogSearchRecommend", screen);
			game.Do("send StateSearch.UpperButtonEvent", "wait 2");
			Assert.Equal(new[] { "1 upper" }, SearchSaves(game));
		}
	}

	// J44: a ticket crane's draw of three: each character is revealed in turn (a character with a
	// skill first offers the skill panel), then all three as a list; OK returns to the crane.
	[Fact]
	public void ResultRevealsOneByOneThenAsAList()
	{
		using (var game = new GameRun())
		{
			ToCrane(game);
			string screen = game.Do("send StateSearch.RightButtonEvent", "send StateSearch.SearchSelectRightEndEvent",
				"send StateSearch.RightButtonEvent", "send StateSearch.SearchSelectRightEndEvent", "screen");
			Assert.Contains("StateSearch.titleLabel: チケットクレーン", screen);
			Assert.Contains("StateSearch.currencyAmountLabel: 2", screen);

			game.Do("send StateSearch.UpperButtonEvent", "wait 2", "send StateSearch.CraneAnimationEndEvent", "wait 4");
			Assert.Equal(new[] { "3 upper" }, SearchSaves(game));
			Assert.True(File.Exists(Path.Combine(game.DataDir, "result.png")));

			Assert.Contains("StateSearchResult.nameLabel: ミズタマ", game.Do(NextCharacter));
			screen = game.Do(NextCharacter);
			Assert.Contains("StateSearchResult.nameLabel: ヒカリン", screen);
			Assert.Contains("StateSearchResult.skillNameLabel: ひかりのスコア", screen);

			game.Do(NextCharacter);
			var result = StateSearchResult.Instance;
			Assert.Equal(StateSearchResult.SubState.List, result.subState);
			Assert.Equal(new[] { "CharacterTypeFrame_5", "CharacterTypeFrame_2", "CharacterTypeFrame_6", "" },
				new[] { "characterType1", "characterType2", "characterType3", "characterType4" }.Select(f => Sprite(result, f)).ToArray());
			Assert.Equal(new[] { false, false, true }, new[] { "new1", "new2", "new3" }.Select(f => Part(result, f).activeSelf).ToArray());

			screen = game.Do("send StateSearchResult.ListOKPressEvent", "wait 3", "screen");
			Assert.StartsWith("state: Search", screen);
			Assert.Contains("StateSearch.titleLabel: チケットクレーン", screen);
			Assert.Empty(UserCharacterListModel.Instance.GetSearchResultList());
		}
	}

	static GameObject Part(StateSearchResult result, string field)
	{
		return (GameObject)typeof(StateSearchResult).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(result);
	}

	static string Sprite(StateSearchResult result, string field)
	{
		return ((UISprite)typeof(StateSearchResult).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(result)).spriteName;
	}

	// J45: after a crystal crane's draw the player shares the first character on Twitter; the post
	// succeeds, search_share gives it a new skill, the dialog shows it at Lv. 1 and OK goes on to
	// the next character. The result screen is gone once the player is back at the crane: a later
	// draw's share sends nothing for the earlier draw's characters.
	[Fact]
	public void SharingAResultGivesANewSkill()
	{
		using (var game = new GameRun())
		{
			ToCrane(game);
			game.Do("send StateSearch.RightButtonEvent", "send StateSearch.SearchSelectRightEndEvent",
				"send StateSearch.UpperButtonEvent", "wait 2", "send StateSearch.CraneAnimationEndEvent", "wait 4");
			Assert.Equal(new[] { "2 upper" }, SearchSaves(game));

			string screen = game.Do("send StateSearchResult.PressEvent", "send StateSearchResult.SkillChangeCenter",
				"send StateSearchResult.TwitterPressEvent", "wait 1", "screen");
			Assert.Equal("9", game.Server.Requests.Last().Fields["stock_id"]);
			Assert.Equal("search_share", game.Calls().Last());
			Assert.Contains("StateDialogSkillChange.afterSkillNameLabel: いなずまぬり", screen);
			Assert.Contains("StateDialogSkillChange.afterSkillLevelLabel: Lv. 1 / 5", screen);
			Assert.Contains("StateSearchResult.skillNameLabel: いなずまぬり", screen);
			Assert.Equal(4, UserCharacterListModel.Instance.Get(9).skillId);
			Assert.False(File.Exists(Path.Combine(game.DataDir, "result.png")));

			screen = game.Do("send StateDialogSkillChange.OkButtonEvent", "send StateDialogSkillChange.destroy", "wait 4", "screen");
			Assert.DoesNotContain("StateDialogSkillChange", screen);
			Assert.Contains("StateSearchResult.nameLabel: ミズタマ", screen);

			game.Do(NextCharacter);
			game.Do(NextCharacter);
			game.Do("send StateSearchResult.ListOKPressEvent", "wait 3");
			var draw = JObject.Parse(File.ReadAllText(Path.Combine(game.ServerData, "search_save.json")));
			draw["user_character_stock"] = new JObject(((JObject)draw["user_character_stock"]).Property("10"));
			game.Reply("search_save", draw.ToString());
			game.Do("send StateSearch.UpperButtonEvent", "wait 2", "send StateSearch.CraneAnimationEndEvent", "wait 4",
				"send StateSearchResult.PressEvent", "send StateSearchResult.SkillChangeCenter", "send StateSearchResult.TwitterPressEvent", "wait 1");
			string[] shared = game.Server.Requests.Where(r => r.EndPoint == "search_share").Select(r => r.Fields["stock_id"]).ToArray();
			Assert.Equal(new[] { "9", "10" }, shared);
		}
	}

	// A server error on sharing returns to the title with nothing of the result over it; the next
	// draw's result opens as one working copy.
	[Fact]
	public void ResultIsGoneAfterAServerError()
	{
		using (var game = new GameRun())
		{
			ToCrane(game);
			game.ErrorToTitle("search_share", "StateSearchResult", "send StateSearch.RightButtonEvent", "send StateSearch.SearchSelectRightEndEvent",
				"send StateSearch.UpperButtonEvent", "wait 2", "send StateSearch.CraneAnimationEndEvent", "wait 4", "send StateSearchResult.PressEvent",
				"send StateSearchResult.SkillChangeCenter", "send StateSearchResult.TwitterPressEvent", "wait 1");

			ToCrane(game);
			string screen = game.Do("send StateSearch.UpperButtonEvent", "wait 2", "send StateSearch.CraneAnimationEndEvent", "wait 4", "screen");
			Assert.Contains("StateSearchResult.nameLabel: ヨルノコ", screen);
			Assert.Single(EngineLoop.FindObjectsOfType(typeof(StateSearchResult)));
		}
	}

	// Costs: miles and crystals are counted against cost x plays. The crystal crane counts paid
	// and free crystals together; the special crystal crane counts paid crystals only. A refusal
	// sends nothing and lets the player try again.
	[Fact]
	public void EachCostIsCheckedAgainstItsOwnBalance()
	{
		using (var game = new GameRun())
		{
			Edit(game, "home_start", "\"crystal_free\": 12", "\"crystal_free\": 40");
			Edit(game, "home_start", "\"point\": 4800", "\"point\": 500");
			ToCrane(game);
			string screen = game.Do("send StateSearch.UnderButtonEvent", "screen");
			Assert.Contains("StateDialog.message: マイルがたりないよ\\nなかまとおわかれするか\\nマスター情報をシェアしてね", screen);
			game.Do(CloseDialog);

			game.Do("send StateSearch.LeftButtonEvent", "send StateSearch.SearchSelectLeftEndEvent");
			screen = game.Do("send StateSearch.UpperButtonEvent", "screen");
			Assert.Contains("StateSearch.titleLabel: スペシャルクリスタルクレーン", screen);
			Assert.Contains("StateSearch.currencyAmountLabel: 3", screen);
			Assert.Contains("StateDialog.message: クリスタルがたりないよ\\nおみせで手に入れてね", screen);
			game.Do(CloseDialog);

			game.Do("send StateSearch.RightButtonEvent", "send StateSearch.SearchSelectRightEndEvent",
				"send StateSearch.RightButtonEvent", "send StateSearch.SearchSelectRightEndEvent");
			screen = game.Do("send StateSearch.UnderButtonEvent", "screen");
			Assert.Contains("StateSearch.underAmountLabel: × 50", screen);
			Assert.Contains("StateDialog.message: クリスタルがたりないよ\\nおみせで手に入れてね", screen);
			game.Do(CloseDialog);
			Assert.Empty(SearchSaves(game));

			game.Do("send StateSearch.UpperButtonEvent", "wait 2");
			Assert.Equal(new[] { "2 upper" }, SearchSaves(game));
		}
	}

	// Schedule: a crane that is not open yet is not offered, and one that closes while the
	// screen is open refuses to play.
	[Fact]
	public void ACraneOutOfItsScheduleDoesNotPlay()
	{
		using (var game = new GameRun())
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			string master = File.ReadAllText(Path.Combine(game.ServerData, "master_data.json"));
			master = ReplaceAfter(master, "\"search_id\": 1,", "\"close_at\": 4102358399", "\"close_at\": " + (now + 5));
			master = ReplaceAfter(master, "\"search_id\": 2,", "\"open_at\": 1577836800", "\"open_at\": " + (now + 86400));
			game.Reply("master_data", master);

			string screen = ToCrane(game);
			Assert.Contains("StateSearch.titleLabel: マイルクレーン", screen);
			Assert.Contains("StateSearch.closeLabel: " + DateTimeOffset.FromUnixTimeSeconds(now + 5).LocalDateTime.ToString("M月d日 HH:mm:ss"), screen);
			screen = game.Do("send StateSearch.RightButtonEvent", "send StateSearch.SearchSelectRightEndEvent", "screen");
			Assert.Contains("StateSearch.titleLabel: チケットクレーン", screen);
			game.Do("send StateSearch.LeftButtonEvent", "send StateSearch.SearchSelectLeftEndEvent");

			while (DateTimeOffset.UtcNow.ToUnixTimeSeconds() <= now + 5)
				Thread.Sleep(200);
			screen = game.Do("send StateSearch.UpperButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: クレーン開催期間が終わったよ\\n\\nリロードしてね", screen);
			Assert.Empty(SearchSaves(game));
		}
	}

	// The first `from` after `marker` (a crane's row of the master data) becomes `to`.
	static string ReplaceAfter(string text, string marker, string from, string to)
	{
		int at = text.IndexOf(from, text.IndexOf(marker, text.IndexOf("\"master_search\"")));
		return text.Substring(0, at) + to + text.Substring(at + from.Length);
	}

	// Draw limit: the special crane plays once; a player who has drawn it once is refused before
	// the cost is looked at.
	[Fact]
	public void ACraneAtItsDrawLimitDoesNotPlay()
	{
		using (var game = new GameRun())
		{
			Edit(game, "home_start", "\"search_id\": 4,\n   \"draw_count\": 0", "\"search_id\": 4,\n   \"draw_count\": 1");
			ToCrane(game);
			string screen = game.Do("send StateSearch.LeftButtonEvent", "send StateSearch.SearchSelectLeftEndEvent", "send StateSearch.UpperButtonEvent", "screen");
			Assert.Contains("StateSearch.titleLabel: スペシャルクリスタルクレーン", screen);
			Assert.Contains("StateDialog.message: 制限回数に達したよ", screen);
			Assert.Empty(SearchSaves(game));
		}
	}

	// Capacity: with more characters than the house holds the crane refuses and OK leads to the
	// character menu.
	[Fact]
	public void AFullHouseSendsThePlayerToTheCharacters()
	{
		using (var game = new GameRun())
		{
			Edit(game, "home_start", "\"character_capacity\": 50", "\"character_capacity\": 7");
			ToCrane(game);
			string screen = game.Do("send StateSearch.UpperButtonEvent", "screen");
			Assert.Contains("StateDialog.message: なかまの家がいっぱいだよ\\n\\nなかまとおわかれするか\\n家を拡張してね", screen);
			Assert.Empty(SearchSaves(game));

			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 3", "screen");
			Assert.StartsWith("state: CharacterMenu", screen);
		}
	}
}
