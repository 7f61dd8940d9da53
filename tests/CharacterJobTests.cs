using System;
using System.IO;
using System.Linq;
using Garveto;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The character jobs (gaps/jobs.md J32-J41) from the start, as a player drives them,
/// then the rules they rest on.</summary>
public class CharacterJobTests
{
	// The returning player on Home closes the login bonus and the news, then taps the footer's
	// character button: character_start, then the character menu.
	static string ToCharacterMenu(GameRun game)
	{
		game.ToHome();
		return game.Do("send StateLoginBonus.TouchEvent", "send StateLoginBonus.destroy", "wait 2",
			"send StateDialogWebView.OkButtonEvent", "wait 2", "send StateFooter.CharacterButtonEvent", "wait 3", "screen");
	}

	// The same, with the title reward of character_start's mission closed.
	static void ToMenu(GameRun game)
	{
		ToCharacterMenu(game);
		game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1");
	}

	// Changes one stored reply of the server for this test (the data are input).
	static void Edit(GameRun game, string endPoint, Action<JObject> edit)
	{
		var json = JObject.Parse(File.ReadAllText(Path.Combine(game.ServerData, endPoint + ".json")));
		edit(json);
		game.Reply(endPoint, json.ToString());
	}

	// A new stock of level 1 that is in no team and not locked.
	static JObject Stock(int stockId, int characterId)
	{
		return JObject.FromObject(new { stock_id = stockId, character_id = characterId, level = 1, exp = 0, hp = 100, attack = 30,
			time = 8, heal = 20, skill_id = 0, skill_level = 0, is_locked = false, is_subspecies = false });
	}

	static string Field(GameRun game, string endPoint, string field)
	{
		return game.Server.Requests.Last(r => r.EndPoint == endPoint).Fields[field];
	}

	// The tap on the n-th item of the character list (a press and release within the long-press time).
	static string[] Tap(int item)
	{
		return new[] { "send CharacterListItem#" + item + ".OnPress", "send CharacterListItem#" + item + ".OnRelease", "wait 1" };
	}

	// J32: the footer's character button calls character_start; the menu opens with the title that
	// the reply's mission_achievement earned.
	[Fact]
	public void CharacterMenuOpensWithTheEarnedTitle()
	{
		using (var game = new GameRun())
		{
			string screen = ToCharacterMenu(game);
			Assert.StartsWith("state: CharacterMenu", screen);
			Assert.Contains("StateHeader.topBarLabel: キャラクターのメニューだよ", screen);
			Assert.Contains("StateDialogGet.message: なかまを5種あつめた\\nのしょうごうを手に入れた！", screen);
			Assert.Contains("StateDialogGet.titleLabel: なかま集め名人", screen);
			Assert.Equal("character_start", game.Calls().Last());
			Assert.Equal(8, UserCharacterListModel.Instance.GetAll().Count);

			screen = game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "wait 1", "screen");
			Assert.DoesNotContain("StateDialogGet", screen);
			Assert.Equal(0, MasterMissionListModel.Instance.stockMasterMissionModel.missionId);
		}
	}

	// J33: team 1's fourth member is replaced from the list; OK saves all five teams.
	[Fact]
	public void TeamIsEditedAndSaved()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			string screen = game.Do("send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3", "screen");
			Assert.StartsWith("state: CharacterDeck", screen);
			Assert.Contains("StateCharacterDeck.deckLabel: チーム 1 / 5", screen);
			Assert.Contains("StateCharacterDeck.costLabel: 13 / 34", screen);

			game.Do("send StateCharacterDeck.Character4ButtonEvent", "wait 3");
			screen = game.Do(Tap(5).Concat(new[] { "wait 2", "screen" }).ToArray());
			Assert.StartsWith("state: CharacterDeck", screen);
			Assert.Contains("StateCharacterDeck.costLabel: 15 / 34", screen);
			Assert.Contains("StateCharacterDeck.yamiLabel: 76", screen);

			screen = game.Do("send StateCharacterDeck.OkButtonEvent", "wait 3", "screen");
			Assert.StartsWith("state: CharacterMenu", screen);
			Assert.Equal("1", Field(game, "character_deck_save", "deck_id"));
			Assert.Equal("1,2,3,5", Field(game, "character_deck_save", "deck1_stock_ids"));
			Assert.Equal("1,5,6,0", Field(game, "character_deck_save", "deck2_stock_ids"));
			Assert.Equal(5, UserDeckListModel.Instance.Get(1).stockId4);
		}
	}

	// A server error on the team's save returns to the title with the team screen gone, and the
	// screen opens again as new.
	[Fact]
	public void TeamScreenIsGoneAfterAServerError()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			game.ErrorToTitle("character_deck_save", "StateCharacterDeck", "send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3",
				"send StateCharacterDeck.OkButtonEvent", "wait 3");

			ToMenu(game);
			string screen = game.Do("send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3", "screen");
			Assert.Contains("StateCharacterDeck.deckLabel: チーム 1 / 5", screen);
			Assert.Single(EngineLoop.FindObjectsOfType(typeof(StateCharacterDeck)));
		}
	}

	// The menu, the info, the enhance and the sell screens are not kept over the title either,
	// and each opens again as one working copy: the menu's buttons answer, the info shows its
	// character, and the enhance screen shows what the list picked.
	[Fact]
	public void CharacterScreensAreGoneAfterAServerError()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			game.ErrorToTitle("character_capacity_save", "StateCharacterMenu", "send StateCharacterMenu.CharacterExpandButtonEvent", "wait 1",
				"send StateDialogTransaction.OkButtonEvent", "send StateDialogTransaction.destroy", "wait 2");
			ToMenu(game);
			Assert.StartsWith("state: CharacterDeck", game.Do("send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3", "screen"));

			string[] toInfo = { "send StateCharacterDeck.Character1ButtonEvent", "wait 3", "send CharacterListItem#1.OnPress", "wait 2" };
			game.ErrorToTitle("lock_save", "StateCharacterInfo", toInfo.Concat(new[] { "send StateCharacterInfo.LockPressEvent", "wait 1" }).ToArray());
			ToMenu(game);
			string screen = game.Do(new[] { "send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3" }.Concat(toInfo).Concat(new[] { "screen" }).ToArray());
			Assert.Contains("StateCharacterInfo.nameLabel: ヒノコ", screen);
			Assert.Single(EngineLoop.FindObjectsOfType(typeof(StateCharacterInfo)));
			game.Do("send StateCharacterInfo.PressEvent", "wait 1", "send StateCharacterList.BackButtonEvent", "wait 3", "send StateCharacterDeck.BackButtonEvent", "wait 3");

			string[] toEnhance = new[] { "send StateCharacterMenu.CharacterEnhanceButtonEvent", "wait 3", "send StateCharacterEnhance.OnPressEnhanceCharacter", "wait 3" }
				.Concat(Tap(1)).Concat(new[] { "wait 2", "send StateCharacterEnhance.OnPressMaterialCharacter1", "wait 3" }).Concat(Tap(8))
				.Concat(new[] { "send StateCharacterList.OKButtonEvent", "wait 3" }).ToArray();
			game.ErrorToTitle("character_enhance_save", "StateCharacterEnhance", toEnhance.Concat(new[] { "send StateCharacterEnhance.OkButtonEvent", "wait 5" }).ToArray());
			ToMenu(game);
			screen = game.Do(toEnhance.Concat(new[] { "screen" }).ToArray());
			Assert.Contains("StateCharacterEnhance.enhancePoint: 120", screen);
			Assert.Single(EngineLoop.FindObjectsOfType(typeof(StateCharacterEnhance)));

			string[] toSell = new[] { "send StateCharacterMenu.CharacterSellButtonEvent", "wait 3", "send StateCharacterSell.OnPressCharacter1", "wait 3" }
				.Concat(Tap(8)).Concat(new[] { "send StateCharacterList.OKButtonEvent", "wait 3" }).ToArray();
			game.Do("send StateCharacterEnhance.BackButtonEvent", "wait 3");
			game.ErrorToTitle("character_sell_save", "StateCharacterSell", toSell.Concat(new[] { "send StateCharacterSell.OkButtonEvent", "wait 2" }).ToArray());
			ToMenu(game);
			screen = game.Do(toSell.Concat(new[] { "screen" }).ToArray());
			Assert.Contains("StateCharacterSell.sellPointLabel: 50", screen);
			Assert.Single(EngineLoop.FindObjectsOfType(typeof(StateCharacterSell)));
		}
	}

	// J34: stock 1 is fed stock 8; the result dialog shows the stats before and after and counts
	// the level up to the server's level.
	[Fact]
	public void CharacterIsEnhanced()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			game.Do("send StateCharacterMenu.CharacterEnhanceButtonEvent", "wait 3", "send StateCharacterEnhance.OnPressEnhanceCharacter", "wait 3");
			game.Do(Tap(1));
			game.Do("wait 2", "send StateCharacterEnhance.OnPressMaterialCharacter1", "wait 3");
			string screen = game.Do(Tap(8).Concat(new[] { "send StateCharacterList.OKButtonEvent", "wait 3", "screen" }).ToArray());
			Assert.StartsWith("state: CharacterEnhance", screen);
			Assert.Contains("StateCharacterEnhance.beforeLevelLabel: 12", screen);
			Assert.Contains("StateCharacterEnhance.enhancePoint: 120", screen);

			screen = game.Do("send StateCharacterEnhance.OkButtonEvent", "wait 5", "screen");
			Assert.Contains("StateDialogCharacterEnhanceResult.beforeHpLabel: 186", screen);
			Assert.Contains("StateDialogCharacterEnhanceResult.afterHpLabel: 192", screen);
			Assert.Contains("StateDialogCharacterEnhanceResult.afterLevelLabel: 13", screen);
			Assert.Equal("1", Field(game, "character_enhance_save", "enhance_stock_id"));
			Assert.Equal("8", Field(game, "character_enhance_save", "enhance_material_stock_ids"));
			Assert.Equal(13, UserCharacterListModel.Instance.Get(1).level);
			Assert.Equal(0, UserCharacterListModel.Instance.Get(8).stockId);
			Assert.Equal(4680, UserMapModel.Instance.Get(false).point);

			screen = game.Do("send StateDialogCharacterEnhanceResult.OkButtonEvent", "send StateDialogCharacterEnhanceResult.destroy", "wait 1", "screen");
			Assert.DoesNotContain("StateCharacterEnhance.beforeLevelLabel", screen);
			Assert.Contains("StateCharacterEnhance.enhancePoint: 0", screen);
		}
	}

	// J35: a character at its max level with its materials evolves for its miles.
	[Fact]
	public void CharacterEvolves()
	{
		using (var game = new GameRun())
		{
			Edit(game, "character_start", json => json["user_character"]["1"]["level"] = 20);
			ToMenu(game);
			game.Do("send StateCharacterMenu.CharacterEvolveButtonEvent", "wait 3", "send StateCharacterEvolve.CharacterButtonEvent", "wait 3");
			string screen = game.Do(Tap(1).Concat(new[] { "wait 2", "screen" }).ToArray());
			Assert.StartsWith("state: CharacterEvolve", screen);
			Assert.Contains("StateCharacterEvolve.evolvePointLabel: 500", screen);

			screen = game.Do("send StateCharacterEvolve.OkButtonEvent", "wait 2", "screen");
			Assert.Equal("18_big", StateDialogCharacterEvolveResult.Instance.afterCharacterImage.spriteName);
			Assert.Equal("1", Field(game, "character_evolve_save", "evolve_stock_id"));
			Assert.Equal(18, UserCharacterListModel.Instance.Get(1).characterId);
			Assert.Equal(4300, UserMapModel.Instance.Get(false).point);

			screen = game.Do("send StateDialogCharacterEvolveResult.OkButtonEvent", "send StateDialogCharacterEvolveResult.destroy", "wait 1", "screen");
			Assert.Contains("StateCharacterEvolve.evolvePointLabel: 0", screen);
		}
	}

	// J36: stock 8 is picked in the list and sold for its miles.
	[Fact]
	public void CharacterIsSoldForMiles()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			game.Do("send StateCharacterMenu.CharacterSellButtonEvent", "wait 3", "send StateCharacterSell.OnPressCharacter1", "wait 3");
			string screen = game.Do(Tap(8).Concat(new[] { "send StateCharacterList.OKButtonEvent", "wait 3", "screen" }).ToArray());
			Assert.StartsWith("state: CharacterSell", screen);
			Assert.Contains("StateCharacterSell.sellPointLabel: 50", screen);

			screen = game.Do("send StateCharacterSell.OkButtonEvent", "wait 2", "screen");
			Assert.Contains("StateDialogGet.message: なかまとおわかれして\\nマイルを手に入れた", screen);
			Assert.Contains("StateDialogGet.amountLabel: × 50", screen);
			Assert.Equal("8", Field(game, "character_sell_save", "sell_stock_ids"));
			Assert.Equal(0, UserCharacterListModel.Instance.Get(8).stockId);
			Assert.Equal(4850, UserMapModel.Instance.Get(false).point);
		}
	}

	// J37: one crystal expands the capacity by five.
	[Fact]
	public void CapacityIsExpandedWithACrystal()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			string screen = game.Do("send StateCharacterMenu.CharacterExpandButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogTransaction.messageLabel: クリスタルを１つ使って\\nなかまの家を拡張する？\\n\\n50 → 55", screen);
			Assert.Contains("StateDialogTransaction.beforeAmountLabel: 15", screen);
			Assert.Contains("StateDialogTransaction.afterAmountLabel: 14", screen);

			screen = game.Do("send StateDialogTransaction.OkButtonEvent", "send StateDialogTransaction.destroy", "wait 2", "screen");
			Assert.Contains("StateDialog.message: なかまの家を拡張したよ\\n\\n50 → 55", screen);
			Assert.Equal("character_capacity_save", game.Calls().Last());
			Assert.Equal(55, UserMapModel.Instance.Get(false).characterCapacity);
			Assert.Equal(11, UserMapModel.Instance.Get(false).crystalFree);
		}
	}

	// J38: the list of team 1's first member is sorted by each of the sort dialog's 16 orders, the
	// items showing the value sorted by where there is one; a tap picks the first one.
	[Fact]
	public void CharacterListSortsByEachOrderAndPicks()
	{
		var orders = new[] {
			new object[] { "ゲット +", new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, "", null },
			new object[] { "ゲット -", new[] { 8, 7, 6, 5, 4, 3, 2, 1 }, "", null },
			new object[] { "タイプ +", new[] { 1, 6, 2, 8, 3, 4, 5, 7 }, "", null },
			new object[] { "タイプ -", new[] { 7, 5, 4, 3, 2, 8, 1, 6 }, "", null },
			new object[] { "レア +", new[] { 1, 2, 3, 8, 4, 6, 5, 7 }, "レア : ", new[] { 1, 1, 1, 1, 2, 2, 3, 4 } },
			new object[] { "レア -", new[] { 7, 5, 4, 6, 1, 2, 3, 8 }, "レア : ", new[] { 4, 3, 2, 2, 1, 1, 1, 1 } },
			new object[] { "コスト +", new[] { 1, 2, 3, 8, 4, 5, 6, 7 }, "コスト : ", new[] { 3, 3, 3, 3, 4, 6, 6, 8 } },
			new object[] { "コスト -", new[] { 7, 5, 6, 4, 1, 2, 3, 8 }, "コスト : ", new[] { 8, 6, 6, 4, 3, 3, 3, 3 } },
			new object[] { "Lv. +", new[] { 6, 7, 8, 5, 4, 3, 2, 1 }, "Lv. : ", new[] { 1, 1, 1, 3, 5, 7, 8, 12 } },
			new object[] { "Lv. -", new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, "Lv. : ", new[] { 12, 8, 7, 5, 3, 1, 1, 1 } },
			new object[] { "HP +", new[] { 8, 4, 2, 1, 3, 5, 6, 7 }, "HP : ", new[] { 140, 154, 182, 186, 196, 212, 260, 260 } },
			new object[] { "HP -", new[] { 6, 7, 5, 3, 1, 2, 4, 8 }, "HP : ", new[] { 260, 260, 212, 196, 186, 182, 154, 140 } },
			new object[] { "攻撃 +", new[] { 8, 3, 2, 4, 1, 5, 7, 6 }, "攻撃 : ", new[] { 35, 48, 56, 67, 73, 76, 85, 90 } },
			new object[] { "攻撃 -", new[] { 6, 7, 5, 1, 4, 2, 3, 8 }, "攻撃 : ", new[] { 90, 85, 76, 73, 67, 56, 48, 35 } },
			new object[] { "スキル +", new[] { 1, 2, 8, 3, 4, 5, 6, 7 }, "", null },
			new object[] { "スキル -", new[] { 7, 6, 5, 4, 3, 2, 8, 1 }, "", null },
		};
		using (var game = new GameRun())
		{
			ToMenu(game);
			game.Do("send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3", "send StateCharacterDeck.Character1ButtonEvent", "wait 3");
			for (int button = 1; button <= 16; button++)
			{
				object[] order = orders[button - 1];
				string screen = game.Do("send StateCharacterList.SortButtonEvent", "wait 1", "send StateDialogCharacterSort.Button" + button + "PressEvent",
					"send StateDialogCharacterSort.destroy", "wait 3", "screen");
				Assert.Contains("StateCharacterList.sortLabel: " + order[0], screen);
				Assert.Equal((int[])order[1], EngineLoop.FindObjectsOfType(typeof(CharacterListItem)).Cast<CharacterListItem>()
					.Select(item => item.userCharacterModel.stockId).Where(id => id != 0).ToArray());
				string[] labels = order[3] == null ? new string[0] : ((int[])order[3]).Select(v => "CharacterListItem.label: " + order[2] + v).ToArray();
				Assert.Equal(labels, screen.Split('\n').Where(line => line.StartsWith("CharacterListItem.label")).ToArray());
			}
			Assert.Equal(16, LocalData.Instance.GetCharacterSort());

			string picked = game.Do(Tap(1).Concat(new[] { "wait 2", "screen" }).ToArray());
			Assert.StartsWith("state: CharacterDeck", picked);
			Assert.Contains("StateCharacterDeck.costLabel: 18 / 34", picked);
			Assert.Equal(7, UserDeckListModel.Instance.GetTmp(1).stockId1);
		}
	}

	// J39: a long press on a list item opens its info; the lock button unlocks it on the server.
	[Fact]
	public void CharacterInfoOpensAndUnlocks()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			game.Do("send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3", "send StateCharacterDeck.Character1ButtonEvent", "wait 3");
			string screen = game.Do("send CharacterListItem#1.OnPress", "wait 2", "screen");
			Assert.Contains("StateCharacterInfo.nameLabel: ヒノコ", screen);
			Assert.Contains("StateCharacterInfo.levelLabel: 12", screen);
			Assert.Contains("StateCharacterInfo.levelMaxLabel:   /  20", screen);
			Assert.Contains("StateCharacterInfo.skillLevelLabel: Lv. 1 / 5", screen);
			Assert.True(UserCharacterListModel.Instance.Get(1).isLocked);

			game.Do("send StateCharacterInfo.LockPressEvent", "wait 1");
			Assert.Equal("1", Field(game, "lock_save", "stock_id"));
			Assert.Equal("False", Field(game, "lock_save", "is_locked"));
			Assert.False(UserCharacterListModel.Instance.Get(1).isLocked);

			// The list is hidden under the info (its items get no release); closing it returns to the list.
			screen = game.Do("send StateCharacterInfo.PressEvent", "wait 1", "screen");
			Assert.StartsWith("state: CharacterList", screen);
			Assert.DoesNotContain("StateCharacterInfo", screen);
		}
	}

	// J40: the library shows six characters a page, names hidden for those never recruited, and
	// the detail counts toward the heart.
	[Fact]
	public void LibraryIsBrowsed()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			string screen = game.Do("send StateCharacterMenu.CharacterLibraryButtonEvent", "wait 3", "screen");
			Assert.Contains("StateLibrary.pageLabel: 1 / 2", screen);
			Assert.Contains("StateLibrary.number3: No.20", screen);
			Assert.Contains("StateLibrary.nameLabel3: ミズタマ", screen);

			screen = game.Do("send StateLibrary.List3ButtonEvent", "wait 1", "send StateLibraryDetail.StartAnimationEndEvent", "wait 1", "screen");
			Assert.Contains("StateLibraryDetail.countLabel: なかまにした数 9", screen);
			Assert.Contains("StateLibraryDetail.remainLabel: 心GETまであと 1", screen);

			// The page turns: the clip redraws the grid midway.
			screen = game.Do("send StateLibraryDetail.OkButtonEvent", "send StateLibraryDetail.destroy", "wait 1",
				"send StateLibrary.RightButtonEvent", "send StateLibrary.SetCharacters", "send StateLibrary.LibrarySelectRightEndEvent",
				"send StateLibrary.MoveEndEvent", "screen");
			Assert.Contains("StateLibrary.pageLabel: 2 / 2", screen);
			Assert.Contains("StateLibrary.nameLabel1: ヒカリン", screen);
			Assert.Contains("StateLibrary.number2: No.35", screen);
			Assert.Contains("StateLibrary.nameLabel2: ？？？", screen);

			// One never recruited opens no detail.
			screen = game.Do("send StateLibrary.List2ButtonEvent", "wait 1", "screen");
			Assert.DoesNotContain("StateLibraryDetail", screen);
			Assert.Equal(new[] { "character_start", "character_start" }, game.Calls().Skip(3).ToArray());
		}
	}

	// J41: a character recruited as often as its rarity asks gives its heart title.
	[Fact]
	public void LibraryHeartIsClaimed()
	{
		using (var game = new GameRun())
		{
			ToMenu(game);
			string screen = game.Do("send StateCharacterMenu.CharacterLibraryButtonEvent", "wait 3",
				"send StateLibrary.List4ButtonEvent", "wait 1", "send StateLibraryDetail.StartAnimationEndEvent", "wait 1", "screen");
			Assert.Contains("StateLibraryDetail.countLabel: なかまにした数 10", screen);
			Assert.Contains("StateLibraryDetail.remainLabel: 心GETまであと 0", screen);

			screen = game.Do("send StateLibraryDetail.GetButtonEvent", "wait 1", "send StateLibraryDetail.destroy", "wait 1", "screen");
			Assert.Contains("StateDialogGet.message: クサボウとこころがかよった\\nを手に入れた！", screen);
			Assert.Contains("StateDialogGet.titleLabel: クサボウのこころ", screen);
			Assert.Equal("23", Field(game, "library_save", "character_id"));
			Assert.True(UserCharacterHistoryListModel.Instance.Get(23).isGotHeart);
			Assert.Equal(1023, UserTitleListModel.Instance.Get(1023).titleId);
		}
	}

	// Team cost: each team's cost against the cap of rank + 29; a save with any team over it is
	// refused, and goes through once the team is mended.
	[Fact]
	public void TeamOverTheCostCapIsRefused()
	{
		using (var game = new GameRun())
		{
			Edit(game, "character_start", json =>
			{
				json["user_character"]["9"] = Stock(9, 35);
				json["user_character"]["10"] = Stock(10, 35);
				json["user_deck"]["3"] = JObject.FromObject(new { deck_id = 3, stock_id1 = 9, stock_id2 = 10, stock_id3 = 5, stock_id4 = 4 });
				json["user_deck"]["4"] = JObject.FromObject(new { deck_id = 4, stock_id1 = 9, stock_id2 = 10, stock_id3 = 7, stock_id4 = 4 });
			});
			ToMenu(game);
			string screen = game.Do("send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3", "send StateCharacterDeck.RightButtonEvent",
				"send StateCharacterDeck.RightButtonEvent", "screen");
			Assert.Contains("StateCharacterDeck.deckLabel: チーム 3 / 5", screen);
			Assert.Contains("StateCharacterDeck.costLabel: 34 / 34", screen);
			screen = game.Do("send StateCharacterDeck.RightButtonEvent", "screen");
			Assert.Contains("StateCharacterDeck.costLabel: 36 / 34", screen);

			screen = game.Do("send StateCharacterDeck.OkButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialog.message: コストオーバーしているチームがあるよ\\nおでかけしてランクをあげよう！", screen);
			Assert.DoesNotContain("character_deck_save", game.Calls());

			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateCharacterDeck.Character1ButtonEvent", "wait 3");
			screen = game.Do(Tap(8).Concat(new[] { "wait 2", "screen" }).ToArray());
			Assert.Contains("StateCharacterDeck.costLabel: 27 / 34", screen);
			screen = game.Do("send StateCharacterDeck.OkButtonEvent", "wait 3", "screen");
			Assert.StartsWith("state: CharacterMenu", screen);
			Assert.Equal("9,10,5,4", Field(game, "character_deck_save", "deck3_stock_ids"));
			Assert.Equal("8,10,7,4", Field(game, "character_deck_save", "deck4_stock_ids"));
		}
	}

	// Enhance experience and levels: a material gives its enhance_exp, half as much again (rounded
	// up) for the base's type; the level follows the growth's totals (100, 220, 360, 520 for levels
	// 2-5); the miles are base level x 10 per material; a rare material warns.
	[Fact]
	public void EnhancePreviewFollowsExperienceAndGrowth()
	{
		using (var game = new GameRun())
		{
			Edit(game, "character_start", json =>
			{
				json["user_character"]["9"] = Stock(9, 20);
				json["user_character"]["10"] = Stock(10, 23);
				json["user_character"]["11"] = Stock(11, 29);
			});
			ToMenu(game);
			game.Do("send StateCharacterMenu.CharacterEnhanceButtonEvent", "wait 3", "send StateCharacterEnhance.OnPressEnhanceCharacter", "wait 3");
			game.Do(Tap(8));
			Func<int[], string> feed = items =>
			{
				game.Do("wait 2", "send StateCharacterEnhance.OnPressMaterialCharacter1", "send StateCharacterEnhance.OnReleaseMaterialCharacter", "wait 3");
				foreach (int item in items) game.Do(Tap(item));
				return game.Do("send StateCharacterList.OKButtonEvent", "wait 3", "screen");
			};

			// A ミズタマ (type 2) fed a クサボウ (type 3): 100, just level 2.
			string screen = feed(new[] { 10 });
			Assert.Contains("StateCharacterEnhance.beforeLevelLabel: 1", screen);
			Assert.Contains("StateCharacterEnhance.afterLevelLabel: 2", screen);
			Assert.Contains("StateCharacterEnhance.enhancePoint: 10", screen);
			Assert.DoesNotContain("StateCharacterEnhance.warningLabel", screen);

			// Another ミズタマ gives 150: 250, level 3.
			screen = feed(new[] { 9, 10 });
			Assert.Contains("StateCharacterEnhance.afterLevelLabel: 3", screen);
			Assert.Contains("StateCharacterEnhance.enhancePoint: 20", screen);

			// A ヨルノコ (rarity 3) gives 300: 550, level 5.
			screen = feed(new[] { 9, 10, 11 });
			Assert.Contains("StateCharacterEnhance.afterLevelLabel: 5", screen);
			Assert.Contains("StateCharacterEnhance.enhancePoint: 30", screen);
			Assert.Contains("StateCharacterEnhance.warningLabel: レアななかまが含まれているよ\\n大丈夫？", screen);
			Assert.DoesNotContain("character_enhance_save", game.Calls());
		}
	}

	// Evolve conditions, checked in order when OK is pressed: a base is chosen, it is at its max
	// level, each material is owned (not the base, not locked), the miles cover the cost.
	// Characters with no evolution are greyed out in the list.
	[Fact]
	public void EvolveChecksLevelMaterialsAndMiles()
	{
		Func<Action<JObject>, bool, string> evolve = (edit, checkList) =>
		{
			using (var game = new GameRun())
			{
				Edit(game, "character_start", edit);
				ToMenu(game);
				game.Do("send StateCharacterMenu.CharacterEvolveButtonEvent", "wait 3");
				if (checkList)
				{
					Assert.Contains("StateDialog.message: しんかさせたい\\nなかまを選んでね", game.Do("send StateCharacterEvolve.OkButtonEvent", "screen"));
					game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateCharacterEvolve.CharacterButtonEvent", "wait 3");
					Assert.StartsWith("state: CharacterList", game.Do(Tap(2).Concat(new[] { "wait 2", "screen" }).ToArray()));
					game.Do(Tap(1));
				}
				else
					game.Do(new[] { "send StateCharacterEvolve.CharacterButtonEvent", "wait 3" }.Concat(Tap(1)).ToArray());
				string screen = game.Do("wait 2", "send StateCharacterEvolve.OkButtonEvent", "wait 1", "screen");
				Assert.DoesNotContain("character_evolve_save", game.Calls());
				return screen;
			}
		};

		Assert.Contains("StateDialog.message: Lv.がたりないよ\\nなかまを強化しよう", evolve(json => { }, true));
		Assert.Contains("StateDialog.message: 素材がたりないよ\\nクレーンやおでかけして集めよう", evolve(json =>
		{
			json["user_character"]["1"]["level"] = 20;
			json["user_character"]["3"]["is_locked"] = true;
		}, false));
		Assert.Contains("StateDialog.message: マイルがたりないよ\\nなかまとおわかれするか\\nマスター情報をシェアしてね", evolve(json =>
		{
			json["user_character"]["1"]["level"] = 20;
			json["user_map"] = JObject.Parse(File.ReadAllText(Path.Combine(GameRun.ShippedData(), "home_start.json")))["user_map"];
			json["user_map"]["point"] = 499;
		}, false));
	}

	// Sell value: the sum of the picks' sell points, a rare pick warning; characters in a team or
	// locked cannot be picked.
	[Fact]
	public void SellValueIsTheSumOfSellPoints()
	{
		using (var game = new GameRun())
		{
			Edit(game, "character_start", json =>
			{
				json["user_character"]["9"] = Stock(9, 29);
				json["user_character"]["10"] = Stock(10, 20);
			});
			ToMenu(game);
			game.Do("send StateCharacterMenu.CharacterSellButtonEvent", "wait 3", "send StateCharacterSell.OnPressCharacter1", "wait 3");
			// Stock 1 is locked and in team 1, stock 2 in team 1.
			string screen = game.Do(Tap(1).Concat(Tap(2)).Concat(Tap(9)).Concat(Tap(10))
				.Concat(new[] { "send StateCharacterList.OKButtonEvent", "wait 3", "screen" }).ToArray());
			Assert.Contains("StateCharacterSell.sellPointLabel: 350", screen);
			Assert.Contains("StateCharacterSell.warningLabel: レアななかまが含まれているよ\\n大丈夫？", screen);

			screen = game.Do("send StateCharacterSell.OkButtonEvent", "wait 2", "screen");
			Assert.Contains("StateDialogGet.amountLabel: × 350", screen);
			Assert.Equal("9,10", Field(game, "character_sell_save", "sell_stock_ids"));
		}
	}
}
