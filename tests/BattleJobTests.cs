using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Garveto;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The battle jobs (gaps/jobs.md J18-J22, the battle and result parts of J24 and J25),
/// played from Home as a player: the map, a character, the quest's two confirmations, then the
/// numbers on the board; and the rules they rest on.</summary>
public class BattleJobTests
{
	// J18: numbers made into ten (once in one operation, twice in three), a target chosen, the
	// numbers reshuffled, a skill, then the fight to its end; quest_save sends what the battle computed.
	[Fact]
	public void PlayerWinsTheBattle()
	{
		using (var game = new GameRun())
		{
			string screen = ToBattle(game);
			Assert.Contains("StateQuestBoard.boardLabel: あなたのターン", screen);
			Assert.Contains("StateQuestHP.userHpLabel: 718 / 718", screen);
			Assert.Contains("StateQuestEnemy.enemyName2: クサボウ", screen);

			int[] dealt = Numbers(game);
			game.Do("send StateQuest.RefreshButtonEvent", "wait 1.1");
			Assert.NotEqual(dealt, Numbers(game));

			game.Do("touch StateQuestEnemy.enemySprite2", "release");
			MakeTen(game, 1);
			Assert.Equal(200, Enemy("enemyHp1"));
			Assert.True(Enemy("enemyHp2") < 250);
			MakeTen(game, 3);
			screen = MakeTen(game, 3);
			Assert.Contains("StateQuestCombo.comboAttackWeightLabel: > 攻撃 x1.6", screen);
			Assert.Contains("StateQuestCharacter.skillCountLabel1: OK", screen);

			screen = Until(game, QuestState.MyTurn, "send StateQuestSkill.OnCharacter1Press", "screen");
			Assert.Contains("StateQuestSkill.skillAnimationLabel: ほのおのちから", screen);
			Assert.Contains("StateQuestCharacter.skillCountLabel1: 2", screen);

			Assert.Contains("StateQuestBoard.boardLabel: おでかけおわり！", Fight(game));
			int clearTime = (int)(float)Field(Commands.Find("StateQuest"), "clearTime");
			Component combo = Commands.Find("StateQuestCombo");
			int maxCombo = (int)combo.GetType().GetMethod("GetMaxCombo").Invoke(combo, null);
			screen = Pass(game, 3);
			Assert.StartsWith("state: QuestResult", screen);
			Assert.Equal("quest_save", game.Calls().Last());
			var sent = game.Server.Requests.Last().Fields;
			Assert.Equal(MasterQuestListModel.Instance.StockScore.ToString(), sent["score"]);
			Assert.True(MasterQuestListModel.Instance.StockScore > 0);
			Assert.Equal(clearTime.ToString(), sent["clear_time"]);
			Assert.Equal(maxCombo.ToString(), sent["combo"]);
			Assert.True(maxCombo >= 6);
			Assert.Equal("1", sent["quest_id"]);
			Assert.Equal("False", sent["is_subspecies"]);
			Assert.Equal(6, UserMapModel.Instance.Get(true).rank);
		}
	}

	// J19: beaten, the player turns the video down and pays a crystal to go on.
	[Fact]
	public void PlayerContinuesWithACrystal()
	{
		using (var game = new GameRun())
		{
			WornOut(game, 5);
			ToBattle(game);
			string screen = Defeat(game);
			Assert.Contains("StateQuestHP.userHpLabel: 0 / 20", screen);
			Assert.Contains("StateDialogYesNo.message: 1日1回まで！", screen);

			screen = game.Do("send StateDialogYesNo.CancelButtonEvent", "send StateDialogYesNo.destroy", "screen");
			Assert.Contains("StateDialogTransaction.messageLabel: クリスタルを１つ使って\\nおでかけをつづける？", screen);
			Assert.Contains("StateDialogTransaction.beforeAmountLabel: 15", screen);
			Assert.Contains("StateDialogTransaction.afterAmountLabel: 14", screen);

			game.Do("send StateDialogTransaction.OkButtonEvent", "send StateDialogTransaction.destroy");
			screen = Until(game, QuestState.MyTurn);
			Assert.Contains("StateQuestHP.userHpLabel: 20 / 20", screen);
			Assert.Equal("quest_continue_save", game.Calls().Last());
			Assert.Equal("1", game.Server.Requests.Last().Fields["location_id"]);
			Assert.Equal("1", game.Server.Requests.Last().Fields["quest_id"]);
			Assert.Equal(11, UserMapModel.Instance.Get(true).crystalFree);
		}
	}

	// J20: beaten, the player watches the video and goes on; beaten again the same quest, the
	// video is not offered a second time, and the player gives up. The transfer of ToHome has
	// loaded scene "LM" again: the ad reaches the new AdmobManager alone.
	[Fact]
	public void PlayerContinuesAfterAVideoOnce()
	{
		using (var game = new GameRun())
		{
			WornOut(game, 5);
			ToBattle(game);
			Defeat(game);
			game.Do("send StateDialogYesNo.OkButtonEvent", "send StateDialogYesNo.destroy");
			string screen = Until(game, QuestState.MyTurn);
			Assert.Contains("StateQuestHP.userHpLabel: 20 / 20", screen);
			Assert.Equal("quest_ad_save", game.Calls().Last());
			Assert.Equal("1", game.Server.Requests.Last().Fields["quest_id"]);
			Assert.True(MasterQuestListModel.Instance.IsWatchedAd);

			screen = Defeat(game);
			Assert.DoesNotContain("StateDialogYesNo", screen);
			Assert.Contains("StateDialogTransaction.messageLabel", screen);
			screen = game.Do("send StateDialogTransaction.CancelButtonEvent", "send StateDialogTransaction.destroy", "wait 3", "screen");
			Assert.StartsWith("state: Map", screen);
			Assert.Equal(1, game.Calls().Count(c => c == "quest_ad_save"));
			Assert.DoesNotContain("quest_continue_save", game.Calls());

			// Another day's quest (quest_start names no video watched): a new video was loaded.
			FromMap(game);
			Assert.Contains("StateDialogYesNo.message: 1日1回まで！", Defeat(game));
		}
	}

	// J21: the player retires during a turn (after thinking better of it once) and is back on the map.
	[Fact]
	public void PlayerRetires()
	{
		using (var game = new GameRun())
		{
			ToBattle(game);
			string screen = game.Do("wait 2", "send StateQuest.RetireButtonEvent", "screen");
			Assert.Contains("StateDialogYesNo.message: 本当にあきらめる？\\n\\n経過時間 : 00 : 00 : 02", screen);
			screen = game.Do("send StateDialogYesNo.CancelButtonEvent", "send StateDialogYesNo.destroy", "wait 1", "screen");
			Assert.DoesNotContain("StateDialogYesNo", screen);

			game.Do("send StateQuest.RetireButtonEvent", "send StateDialogYesNo.OkButtonEvent", "send StateDialogYesNo.destroy");
			screen = game.Do("screen");
			Assert.Contains("StateDialog.message: なかまを育ててまたチャレンジ！", screen);
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 3", "screen");
			Assert.StartsWith("state: Map", screen);
			Assert.DoesNotContain("quest_save", game.Calls());
		}
	}

	// J22: after the win, the result shows the first clear, the rank up, the score the server
	// counted, the new characters and the day's first bonus, then goes on to the master challenge.
	[Fact]
	public void ResultShowsWhatTheServerReplied()
	{
		using (var game = new GameRun())
		{
			ToBattle(game);
			Fight(game);
			string screen = Pass(game, 3);
			Assert.Contains("StateDialog.message: クリスタルGET!", screen);
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 0.5", "screen");
			Assert.Contains("StateDialog.message: ランクが6にあがったよ！", screen);
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "touch", "wait 1", "release", "screen");
			Assert.Contains("StateQuestResult.scoreLabel: 11000", screen);
			Assert.Contains("StateQuestResult.timeBonusLabel: 1500", screen);
			Assert.Contains("StateQuestResult.comboBonusLabel: 800", screen);
			Assert.Contains("StateQuestResult.totalScoreLabel: 13300", screen);
			Assert.Contains("StateQuestResult.hiScoreLabel: 13300", screen);

			screen = game.Do("wait 1", "send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 0.5", "screen");
			Assert.Contains("StateDialogGet.message: 今日はじめての\\nおでかけボーナス！", screen);
			Assert.Equal(2, UserCharacterListModel.Instance.GetQuestResultList().Count);
			screen = game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "send StateQuestResult.OnPress", "wait 3", "screen");
			Assert.StartsWith("state: QuestGod", screen);
			Assert.Equal(13300L, UserQuestStockModel.Instance.Get().totalScore);
		}
	}

	// J24: the subspecies on the map, one battle against it at twice its HP, its result, and the map.
	[Fact]
	public void PlayerBeatsASubspecies()
	{
		using (var game = new GameRun())
		{
			game.ToHome();
			game.Do("send StateHome.MapPressEvent", "wait 5");
			Assert.True((bool)Field(Commands.Find("MapCharacter#3"), "IsSubspecies"));
			game.Do("send MapCharacter#3.OnMapCharacterPressEvent", "wait 1", "send StateQuestConfirm.OkButtonEvent",
				"send StateQuestConfirmDeck.OkButtonEvent", "wait 1", "send StateQuestConfirmDeck.destroy", "wait 3");
			string screen = Until(game, QuestState.MyTurn);
			Assert.Contains("StateQuestEnemy.enemyName1: ヒノコ", screen);
			Assert.DoesNotContain("enemyName2", screen);
			Assert.Equal(600, Enemy("enemyHp1"));

			Fight(game);
			screen = Pass(game, 3);
			Assert.StartsWith("state: QuestResultSubspecies", screen);
			Assert.Equal(new[] { "quest_subspecies_start", "quest_subspecies_save" }, game.Calls().Skip(4));
			Assert.Equal("3", game.Server.Requests.Last().Fields["location_id"]);
			Assert.Equal(29, (int)Field(Commands.Find("SubspeciesCharacter"), "characterId"));
			Assert.True(UserCharacterListModel.Instance.Get(9).isSubspecies);

			Assert.StartsWith("state: Map", game.Do("send StateQuestResultSubspecies.PressEvent", "wait 3", "screen"));
			Assert.False(MasterQuestListModel.Instance.IsSubspecies);
		}
	}

	// J25: a travel's quest from the travel list, its battle, the time record and first-travel
	// gift, and home_start back Home.
	[Fact]
	public void PlayerTravelsAndReturnsHome()
	{
		using (var game = new GameRun())
		{
			game.ToHome();
			game.Do(Travel);
			Assert.Contains("StateQuestEnemy.enemyName1: クサボウ", Until(game, QuestState.MyTurn));

			Fight(game);
			int clearTime = (int)(float)Field(Commands.Find("StateQuest"), "clearTime");
			string screen = Pass(game, 3);
			Assert.Contains("StateDialogGet.message: 初りょこうのお祝いGET!", screen);
			Assert.Contains("StateDialogGet.amountLabel: × 1000", screen);
			Assert.Contains("StateQuestResult.questLabel: 北の港町港町のりょこう", screen);
			Assert.Contains("StateQuestResult.timeRecordLabel: 00 : 02 : 00", screen);
			var sent = game.Server.Requests.Last().Fields;
			Assert.Equal("quest_travel_save", sent["p"]);
			Assert.Equal("1", sent["travel_id"]);
			Assert.Equal("10", sent["quest_id"]);
			Assert.Equal(clearTime.ToString(), sent["clear_time"]);
			Assert.Equal(120, UserTravelListModel.Instance.Get(1, 10).clearTime);

			game.Do(TravelResult);
			Assert.Contains("StateDialogGet.message: 今日はじめての\\nおでかけボーナス！", game.Screen());
			screen = game.Do("send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "send StateQuestResult.OnPress", "wait 3", "screen");
			Assert.StartsWith("state: Home", screen);
			Assert.Equal("home_start", game.Calls().Last());
			Assert.Equal(0, MasterTravelListModel.Instance.stockMasterTravelModel.travelId);
		}
	}

	// The home bar's first travel, up to its battle.
	static readonly string[] Travel = { "send StateHomeBar.EventButtonEvent", "send StateHomeBar.TravelButtonEvent", "send TravelParent#1.PressEvent",
		"send TravelChild.PressEvent", "wait 1", "send StateQuestConfirm.OkButtonEvent",
		"send StateQuestConfirmDeck.OkButtonEvent", "wait 1", "send StateQuestConfirmDeck.destroy", "wait 3" };

	// A travel's result, from its first dialog up to the day's first-travel bonus.
	static readonly string[] TravelResult = { "send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "touch", "wait 1", "release",
		"send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 1",
		"send StateQuestResult.OnPress", "send StateQuestResult.OnPress" };

	// A server error on the way home from a travel's result returns to the title with nothing of
	// the result over it, and the next travel's result goes on to Home.
	[Fact]
	public void ResultScreenIsGoneAfterAServerError()
	{
		using (var game = new GameRun())
		{
			string[] toHome = TravelResult.Concat(new[] { "send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "send StateQuestResult.OnPress", "wait 3" }).ToArray();
			Action toResult = () =>
			{
				game.ToHome();
				game.Do(Travel);
				Until(game, QuestState.MyTurn);
				Fight(game);
				Pass(game, 3);
			};
			toResult();
			game.ErrorToTitle("home_start", "StateQuestResult", toHome);

			toResult();
			string screen = game.Do(toHome.Concat(new[] { "wait 1", "screen" }).ToArray());
			Assert.StartsWith("state: Home", screen);
			Assert.DoesNotContain("StateQuestResult", screen);
		}
	}

	// Damage and combo: a ten in one operation attacks with that operator's character and resets
	// the combo; in three, each operation's character attacks, the combo grows and the skills
	// charge; a division with a remainder is refused. The damage shown is the damage dealt, and a
	// tenth of it is scored.
	[Fact]
	public void TensAttackAndCombosGrow()
	{
		using (var game = new GameRun())
		{
			ToBattle(game);
			var damages = new List<int>();
			string screen = MakeTen(game, 1, damages);
			Assert.Contains("StateQuestCombo.comboAttackWeightLabel: > Reset", screen);
			Assert.Single(damages);
			Assert.Equal(200 + 250 - damages[0], Enemy("enemyHp1") + Enemy("enemyHp2"));
			Assert.Equal((damages[0] + 9) / 10, (int)Field(Commands.Find("StateQuestScore"), "Score"));

			damages.Clear();
			screen = MakeTen(game, 3, damages);
			Assert.Contains("StateQuestCombo.comboAttackWeightLabel: > 攻撃 x1.3", screen);
			Assert.Equal(3, damages.Count);
			Assert.Contains("StateQuestCharacter.skillCountLabel1: 1", screen);
			Assert.Contains("StateQuestCharacter.skillCountLabel4: 3", screen);

			int[] numbers = Numbers(game);
			var refused = (from i in Enumerable.Range(0, numbers.Length) from j in Enumerable.Range(0, numbers.Length)
				where i != j && Apply(numbers[i], '/', numbers[j]) < 0 select Tuple.Create(i + 1, j + 1)).First();
			screen = Operate(game, refused.Item1, '/', refused.Item2);
			Assert.Contains("StateDialog.message: わりきれないよ", screen);
			Assert.Equal(2, Numbers(game).Length);
			Assert.Equal(4, Numbers(game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 1", "screen")).Length);
		}
	}

	// A number of the attacker's type multiplies the attack by 1.25: attack 100 at combo 5 with one
	// match is ceil(150 × 1.25) = 188, then ±5% and the defence of 5 (type 2 on type 2 is neutral).
	[Fact]
	public void ATypeMatchMultipliesTheAttackBy125()
	{
		using (var game = new GameRun())
		{
			ToBattle(game);
			var attack = StateQuestAttack.Instance;
			attack.SetAttackModelQueue(new StateQuestAttack.AttackModel { attack = 100, characterPosition = 1, characterType = 2,
				numberType1 = 2, numberType2 = 3, combo = 5, skillAttackWeight = 1f, skillHealWeight = 1f }, true);
			for (int i = 0; i < 40 && attack.AttackFlag; i++)
				game.Do("wait 0.25");
			Assert.InRange(attack.GetLastDamage(), 179 - 5, 198 - 5);
		}
	}

	// Skills: one still charging tells the turns left, a character with none says so (a charged one
	// fires in PlayerWinsTheBattle); one whose level is past its turns (4 turns, level 5) is ready
	// at once and again after it fires.
	[Fact]
	public void SkillsFireOnlyWhenCharged()
	{
		using (var game = new GameRun())
		{
			Team(game, character =>
			{
				if ((int)character["stock_id"] == 4) character["skill_id"] = 0;
				if ((int)character["stock_id"] == 3) character["skill_level"] = 5;
			});
			string screen = ToBattle(game);
			Assert.Contains("StateQuestCharacter.skillCountLabel4: -", screen);
			Assert.Contains("StateQuestCharacter.skillCountLabel3: 0", screen);
			screen = game.Do("send StateQuestSkill.OnCharacter2Press", "screen");
			Assert.Contains("StateDialogSkill.messageLabel: スキル発動まであと2ターン", screen);
			Assert.Contains("StateDialogSkill.skillNameLabel: みずのながれ", screen);
			screen = game.Do("send StateDialogSkill.OkButtonEvent", "send StateDialogSkill.destroy", "send StateQuestSkill.OnCharacter4Press", "screen");
			Assert.Contains("StateDialog.message: スキルを持っていない！", screen);
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateQuestSkill.OnCharacter1Press", "screen");
			Assert.Contains("StateDialogSkill.messageLabel: スキル発動まであと2ターン", screen);
			Assert.DoesNotContain("skillAnimationLabel", screen);
			screen = game.Do("send StateDialogSkill.OkButtonEvent", "send StateDialogSkill.destroy", "send StateQuestSkill.OnCharacter3Press", "screen");
			Assert.Contains("StateQuestCharacter.skillCountLabel3: 0", screen);
			Assert.DoesNotContain("StateDialog.message", screen);
		}
	}

	// Enemy turns: when the turn's time is up the enemies act in order, their hits take the team's
	// HP, and the turn comes back with the skills one turn nearer.
	[Fact]
	public void EnemiesActWhenTheTurnIsUp()
	{
		using (var game = new GameRun())
		{
			ToBattle(game);
			string screen = game.Do("wait 12", "screen");
			Assert.Contains("StateQuestBoard.boardLabel: あいてのターン", screen);
			screen = Pass(game, 1.5f);
			Assert.Contains("StateQuestEnemy.enemySkillLabel1: たいあたり", screen);
			Assert.Contains("StateQuestHP.userHpMinusLabel: - 30", screen);
			screen = Until(game, QuestState.MyTurn);
			Assert.Contains("StateQuestHP.userHpLabel: 688 / 718", screen);
			Assert.Contains("StateQuestCharacter.skillCountLabel1: 1", screen);
			Assert.Contains("StateQuestCharacter.skillCountLabel4: 3", screen);
		}
	}

	// HP and defeat: the team's HP at 0 during the enemies' turn loses the battle; a video is offered
	// only if none was watched for this quest, a crystal only to a player who has one; with neither,
	// the outing ends on the map.
	[Fact]
	public void DefeatOffersOnlyWhatThePlayerHas()
	{
		using (var game = new GameRun())
		{
			JObject start = WornOut(game, 5);
			start["is_watched_ad"] = true;
			start["user_map"]["crystal"] = 0;
			start["user_map"]["crystal_free"] = 0;
			game.Reply("quest_start", start.ToString());
			ToBattle(game);
			string screen = Defeat(game);
			Assert.Contains("StateQuestBoard.boardLabel: ま、まけた・・・", screen);
			Assert.DoesNotContain("StateDialogYesNo", screen);
			Assert.Contains("StateDialog.message: クリスタルがあるとコンティニューできるよ！\\nおみせで手に入れよう！", screen);
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 3", "screen");
			Assert.StartsWith("state: Map", screen);
			Assert.DoesNotContain("quest_save", game.Calls());
		}
	}

	// The result as the reply says: without first clear, rank up or the day's first bonus, none of
	// their dialogs shows, and a total below the reply's high score leaves the high score.
	[Fact]
	public void ResultWithoutBonusesShowsNoDialog()
	{
		using (var game = new GameRun())
		{
			JObject reply = Data(game, "quest_save");
			reply["quest_result"] = new JObject { { "hi_score", 20000 } };
			reply.Remove("day_first_clear");
			((JObject)reply["user_quest_stock"])["total_score"] = 9000;
			game.Reply("quest_save", reply.ToString());
			ToBattle(game);
			Fight(game);
			string screen = Pass(game, 3);
			Assert.DoesNotContain("StateDialog", screen);
			screen = game.Do("touch", "wait 1", "release", "screen");
			Assert.Contains("StateQuestResult.totalScoreLabel: 9000", screen);
			Assert.Contains("StateQuestResult.hiScoreLabel: 20000", screen);
			screen = game.Do("wait 1", "send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 0.5", "screen");
			Assert.DoesNotContain("StateDialogGet", screen);
			Assert.StartsWith("state: QuestGod", game.Do("send StateQuestResult.OnPress", "wait 3", "screen"));
		}
	}

	// --- the player's hands and the passing of time ---

	// Home -> Map -> the first map character (赤れんがの駅舎, quest 1) -> OK -> team OK -> the battle,
	// up to the player's first turn.
	static string ToBattle(GameRun game)
	{
		game.ToHome();
		game.Do("send StateHome.MapPressEvent", "wait 5");
		return FromMap(game);
	}

	static string FromMap(GameRun game)
	{
		game.Do("send MapCharacter.OnMapCharacterPressEvent", "wait 1",
			"send StateQuestConfirm.OkButtonEvent", "send StateQuestConfirmDeck.OkButtonEvent", "wait 1", "send StateQuestConfirmDeck.destroy", "wait 3");
		return Until(game, QuestState.MyTurn);
	}

	enum QuestState { BattleStart, MyTurnStart, MyTurn, MyTurnEnd, EnemyTurnStart, EnemyTurn, EnemyTurnEnd, Win, Lose, RoadToNextBattle, BattleEnd, Wait }

	static QuestState Sub()
	{
		Component quest = Commands.Find("StateQuest");
		return quest == null ? QuestState.Wait : (QuestState)(int)Field(quest, "questSubState");
	}

	static object Field(Component component, string name)
	{
		return component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(component);
	}

	static int Enemy(string field)
	{
		return (int)Field(Commands.Find("StateQuestEnemy"), field);
	}

	// The board shows a message whose clip has not ended.
	static bool BoardShown()
	{
		Component board = Commands.Find("StateQuestBoard");
		return board != null && ((System.Collections.ICollection)Field(board, "queue")).Count > 0 && (bool)Field(board, "isAnimationStart");
	}

	// A moment passes; a message on the board ends as its clip does, 2 s after it began.
	internal static string Pass(GameRun game, float seconds = 0.25f)
	{
		if (BoardShown()) game.Do("wait 2", "send StateQuestBoard.AnimationEndEvent");
		return game.Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture), "screen");
	}

	// Time passes until the quest reaches that state; then the commands.
	static string Until(GameRun game, QuestState state, params string[] then)
	{
		for (int i = 0; i < 400 && Sub() != state; i++)
			Pass(game);
		return game.Do(then.Length == 0 ? new[] { "screen" } : then);
	}

	// The enemies win: time passes until the board's "ま、まけた・・・" has been read.
	static string Defeat(GameRun game)
	{
		Until(game, QuestState.Lose);
		for (int i = 0; i < 40 && !BoardShown(); i++)
			game.Do("wait 0.25");
		return Pass(game);
	}

	// The numbers on the board, in the order the host finds them (Number#1, Number#2, ...).
	static int[] Numbers(GameRun game)
	{
		return Numbers(game.Screen());
	}

	internal static int[] Numbers(string screen)
	{
		return screen.Split('\n').Where(l => l.StartsWith("Number.numberTextLabel: "))
			.Select(l => int.Parse(l.Substring("Number.numberTextLabel: ".Length))).ToArray();
	}

	// One operation as the player does it: touch the first number, drag to the operator (up +,
	// left -, down ×, right ÷), let go, touch the second.
	internal static string Operate(GameRun game, int first, char op, int second)
	{
		string drag = op == '+' ? "drag 0 100" : op == '-' ? "drag -100 0" : op == '*' ? "drag 0 -100" : "drag 100 0";
		return game.Do("touch Number#" + first, drag, "release", "touch Number#" + second, "release", "wait 0.3", "screen");
	}

	static int Apply(int a, char op, int b)
	{
		if (op == '+') return a + b;
		if (op == '*') return a * b;
		if (op == '-') return Math.Abs(a - b);
		int big = Math.Max(a, b), small = Math.Min(a, b);
		return small == 0 || big % small != 0 ? -1 : big / small;
	}

	// Operations (positions in the numbers as they will be: the two used leave, the result joins
	// the end) that make 10 at the last one and not before.
	static List<Tuple<int, char, int>> Solve(List<int> numbers, int steps)
	{
		for (int i = 0; i < numbers.Count; i++)
			for (int j = 0; j < numbers.Count; j++)
				foreach (char op in "+-*/")
				{
					int r = i == j ? -1 : Apply(numbers[i], op, numbers[j]);
					if (r < 0 || (steps > 1) == (r == 10)) continue;
					var step = Tuple.Create(i + 1, op, j + 1);
					if (steps == 1) return new List<Tuple<int, char, int>> { step };
					var rest = numbers.Where((n, k) => k != i && k != j).ToList();
					rest.Add(r);
					var more = Solve(rest, steps - 1);
					if (more != null) { more.Insert(0, step); return more; }
				}
		return null;
	}

	// Makes 10 in that many operations (0: three if the numbers allow it, else one), reshuffling
	// until they allow it, then waits as a patient player does until the attacks are over, the
	// damages shown going into the list and their labels ending as their clips do. Null when the
	// turn ended first.
	static string MakeTen(GameRun game, int steps, List<int> damages = null)
	{
		while (Sub() == QuestState.MyTurn)
		{
			List<int> numbers = Numbers(game).ToList();
			var plan = steps > 0 ? Solve(numbers, steps) : Solve(numbers, 3) ?? Solve(numbers, 1);
			if (plan == null)
			{
				game.Do("send StateQuest.RefreshButtonEvent", "wait 1.1");
				continue;
			}
			foreach (var step in plan)
				Operate(game, step.Item1, step.Item2, step.Item3);
			Component attack = Commands.Find("StateQuestAttack");
			string screen = game.Screen();
			while (attack != null && (bool)Field(attack, "AttackFlag"))
				screen = game.Do("wait 0.25", "screen");
			foreach (string label in screen.Split('\n').Where(l => l.StartsWith("DamageLabelScript.damageLabel: ")))
			{
				if (damages != null) damages.Add(int.Parse(label.Substring("DamageLabelScript.damageLabel: ".Length)));
				game.Do("send DamageLabelScript.AnimationEndEvent");
			}
			return screen;
		}
		return null;
	}

	// Plays the battle to its end, making ten at each of the player's turns, until the board says
	// "おでかけおわり！"; returns that screen.
	internal static string Fight(GameRun game)
	{
		string screen = "";
		for (int k = 0; k < 400 && !screen.Contains("boardLabel: おでかけおわり！"); k++)
			screen = Sub() == QuestState.MyTurn ? MakeTen(game, 0) ?? "" : Pass(game);
		return screen;
	}

	static JObject Data(GameRun game, string endPoint)
	{
		return JObject.Parse(File.ReadAllText(Path.Combine(game.ServerData, endPoint + ".json")));
	}

	// quest_start's reply with the player's characters as the server sends them, changed.
	static JObject Team(GameRun game, Action<JToken> change)
	{
		JObject start = Data(game, "quest_start"), home = Data(game, "home_start");
		foreach (JProperty character in home["user_character"].Children<JProperty>())
			change(character.Value);
		start["user_character"] = home["user_character"];
		game.Reply("quest_start", start.ToString());
		return start;
	}

	// The team worn out: the characters come with that HP.
	static JObject WornOut(GameRun game, int hp)
	{
		return Team(game, character => character["hp"] = hp);
	}
}
