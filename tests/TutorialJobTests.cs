/*
 * Drives a new player through the whole tutorial by sending UI events, waits, touches and drags to
 * a running GameRun, then checks the screen text, the tutorial progress kept in UserMapModel and
 * the fields of the requests the server received. Each server step has its reply loaded from the
 * shipped tutorial data before the event that sends that request. Guide taps and battle moves come
 * from the helpers of UserInfoJobTests and BattleJobTests. The steps must run in this order, since
 * each assertion reads the state the step before it left.
 */
using System.IO;
using System.Linq;
using Garveto;
using Xunit;

/// <summary>The tutorial walkthrough (gaps/jobs.md J07) from the start, as a new player drives it.</summary>
public class TutorialJobTests
{
	// The server's reply for this step of the tutorial (the stand-in computes nothing: the
	// player's progress comes from the replies of stubs/GameServer/data/tutorial).
	static void Reply(GameRun game, string endPoint)
	{
		// The file is named after the end point: "quest_start" reads tutorial/quest_start.json
		// under the shipped data folder. Call it before the event that sends the request, so that
		// request gets this reply.
		game.Reply(endPoint, File.ReadAllText(Path.Combine(GameRun.ShippedData(), "tutorial", endPoint + ".json")));
	}

	// The part's dialog is closed: OK, then the end of its clip.
	static string Close(GameRun game, int seconds)
	{
		// The wait lets the next state load before the screen is read, so callers pass the time
		// that state needs: 5 for the map, 1 for the quest, 3 for the result.
		return game.Do("send StateDialogTutorialProgress.OkButtonEvent", "send StateDialogTutorialProgress.destroy", "wait " + seconds, "screen");
	}

	// The attack of a ten ends: its damage label's clip ends.
	static string Attack(GameRun game)
	{
		// The 3 seconds let the attack play out. The animation end is then sent directly, so the
		// guide that follows the attack can appear.
		return game.Do("wait 3", "send DamageLabelScript.AnimationEndEvent", "screen");
	}

	// J07: the five parts of the tutorial, from START to Home's "チュートリアル完了!".
	[Fact]
	public void NewPlayerPlaysTheTutorialToItsEnd()
	{
		// The run is disposed when the block ends, even when an assertion throws.
		using (var game = new GameRun())
		{
			// START, the terms, the opening and the first part's dialog; the map's guide.
			game.Do("send StateTitle.StartPressEvent", "send StateDialogWebView.OkButtonEvent", "wait 8");
			// The tutorial screen's OK brings the first part's dialog, numbered 1 of 5.
			Assert.Contains("StateDialogTutorialProgress.messageLabel: チュートリアル 1 / 5", game.Do("send StateTutorial.OkButtonEvent", "screen"));
			string screen = Close(game, 5);
			Assert.StartsWith("state: Map", screen);
			Assert.Contains("StateGuide.upperMessageLabel: ここがあなたのいる\\nマップだよ", screen);
			// Progress tracks the parts: 2 here, 3 in the quest, 4 at the result, 5 back on the
			// map, and 0 once the tutorial ends.
			Assert.Equal(2, UserMapModel.Instance.Get(true).tutorialProgress);
			MapCharacter character = (MapCharacter)Commands.Find("MapCharacter");
			// The map holds a single character, id 17 at location 0, and no second one.
			Assert.Equal(new[] { 17, 0 }, new[] { character.characterId, character.locationId });
			Assert.Null(Commands.Find("MapCharacter#2"));
			// Taps on the map are ignored until the guide's two messages have been tapped through.
			Assert.False(StateMap.Instance.isTappable);
			Assert.Contains("StateGuide.upperMessageLabel: マップのなかに\\nキャラクターを発見！", UserInfoJobTests.TapGuide(game, 1));
			Assert.Contains("StateGuide.upperMessageLabel: タッチしてみよう！", UserInfoJobTests.TapGuide(game, 1));
			Assert.True(StateMap.Instance.isTappable);

			// The tutorial character's quest, its master, then the team: the switch is locked.
			screen = game.Do("send MapCharacter.OnMapCharacterPressEvent", "wait 1", "screen");
			Assert.Contains("StateQuestConfirm.questName: はじめてのおでかけ", screen);
			Assert.Contains("StateQuestConfirm.godNameLabel: チュートリアルマスター", screen);
			Assert.Contains("StateGuide.upperMessageLabel: キャラクターがいる\\n場所の情報だよ！", screen);
			Assert.Contains("StateGuide.upperMessageLabel: この場所に\\nおでかけしてみよう！", UserInfoJobTests.TapGuide(game, 3));
			// The team arrow is pressed, but the label below still reads team 1 of 5, which shows
			// the switch is locked.
			screen = game.Do("send StateGuide.TapEvent", "send StateQuestConfirm.OkButtonEvent", "wait 1", "send StateQuestConfirmDeck.RightButtonEvent", "screen");
			Assert.Contains("StateGuide.upperMessageLabel: おでかけにいく\\nチームを選択できるよ！", screen);
			Assert.Contains("StateQuestConfirmDeck.deckLabel: チーム 1 / 5", screen);
			Assert.Contains("StateGuide.upperMessageLabel: さあおでかけに行こう！", UserInfoJobTests.TapGuide(game, 1));

			// The second part's dialog; its OK starts the quest (quest_start).
			screen = game.Do("send StateGuide.TapEvent", "send StateQuestConfirmDeck.OkButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogTutorialProgress.messageLabel: チュートリアル 2 / 5\\nクリスタル2つめGET!", screen);
			Assert.DoesNotContain("StateGuide", screen);
			Reply(game, "quest_start");
			screen = Close(game, 1);
			// Requests with no end point are skipped, so the last real call is the one checked.
			GameServer.Request start = game.Server.Requests.Last(r => r.EndPoint != null);
			Assert.Equal("quest_start", start.EndPoint);
			// Team 1, location 0 and quest 0 are the tutorial's quest.
			Assert.Equal(new[] { "1", "0", "0" }, new[] { start.Fields["deck_id"], start.Fields["location_id"], start.Fields["quest_id"] });
			screen = game.Do("send StateQuestConfirmDeck.destroy", "wait 2", "screen");
			Assert.StartsWith("state: Quest", screen);
			Assert.Equal(3, UserMapModel.Instance.Get(true).tutorialProgress);
			Assert.True(StateQuestTutorial.Instance.IsTutorial());
			Assert.Contains("StateQuestBoard.boardLabel: おでかけ : 1 / 3", screen);

			// The scripted battle, round 1: 8 + 2.
			screen = BattleJobTests.Pass(game, 1);
			Assert.Contains("StateGuide.upperMessageLabel: このせかいでは\\n「すうじあそび」が\\n流行ってるんだ", screen);
			Assert.Contains("StateGuide.upperMessageLabel: これだけ覚えよう！", UserInfoJobTests.TapGuide(game, 2));
			screen = game.Do("send StateGuide.TapEvent", "wait 1", "screen");
			Assert.Contains("StateQuestBoard.boardLabel: あなたのターン", screen);
			screen = BattleJobTests.Pass(game, 1);
			Assert.Contains("StateGuide.upperMessageLabel: たとえば・・・", screen);
			Assert.Equal(new[] { 2, 8 }, BattleJobTests.Numbers(screen));
			Assert.Contains("StateGuide.upperMessageLabel: 数字を長押し\\n→上にスワイプして\\n[+]を選択しよう", UserInfoJobTests.TapGuide(game, 1));
			UserInfoJobTests.TapGuide(game, 2);
			// The scripted battle now waits for the addition gesture, so a gesture other than the
			// one the guide asks for would not match this state.
			Assert.Equal(StateQuestTutorial.TutorialSubState.Number2_Addition_Wait, StateQuestTutorial.Instance.tutorialSubState);
			// The upward drag of 100 picks the [+] the guide names.
			screen = game.Do("touch Number#2", "drag 0 100", "release", "wait 0.3", "screen");
			Assert.Contains("StateGuide.upperMessageLabel: GOOD!\\nもうひとつの数字を\\n選択してみよう！", screen);
			game.Do("send StateGuide.TapEvent", "wait 0.5", "touch Number#1", "release");
			screen = Attack(game);
			// The two numbers 8 and 2 make 10, which is the attack.
			Assert.Contains("StateGuide.upperMessageLabel: おめでとう！\\n8 + 2 で\\n10ができたね！", screen);
			Assert.Contains("StateGuide.upperMessageLabel: 10をつくると\\n相手にダメージを\\n与えられるよ！", UserInfoJobTests.TapGuide(game, 1));

			// Round 2: 2 × 5.
			screen = game.Do("send StateGuide.TapEvent", "wait 1", "screen");
			Assert.Contains("StateQuestBoard.boardLabel: おでかけ : 2 / 3", screen);
			screen = BattleJobTests.Pass(game, 1);
			Assert.Contains("StateGuide.upperMessageLabel: 記号は[+]\\nだけじゃないよ！", screen);
			Assert.Equal(new[] { 2, 5 }, BattleJobTests.Numbers(screen));
			Assert.Contains("StateGuide.upperMessageLabel: 数字を長押し\\n→下にスワイプして\\n[×]を選択しよう", UserInfoJobTests.TapGuide(game, 2));
			UserInfoJobTests.TapGuide(game, 2);
			// The downward drag picks [×]: 2 × 5 makes 10.
			screen = game.Do("touch Number#1", "drag 0 -100", "release", "wait 0.3", "screen");
			Assert.Contains("StateGuide.upperMessageLabel: GOOD!\\nもうひとつの数字を\\n選択してみよう！", screen);
			game.Do("send StateGuide.TapEvent", "wait 0.5", "touch Number#2", "release");
			Assert.Contains("StateGuide.upperMessageLabel: その調子！なかまの属性と\\n同じ色の数字を使うと\\n攻撃UP！", Attack(game));

			// Round 3: 1 + 2 + 3 + 4, a combo of three operations.
			screen = game.Do("send StateGuide.TapEvent", "wait 1", "screen");
			Assert.Contains("StateQuestBoard.boardLabel: おでかけ : 3 / 3", screen);
			screen = BattleJobTests.Pass(game, 1);
			Assert.Contains("StateGuide.upperMessageLabel: 今度は数字が\\n4つあるよ！", screen);
			Assert.Contains("StateQuestEnemy.enemyName1: ヒノコ", screen);
			Assert.Equal(new[] { 1, 2, 3, 4 }, BattleJobTests.Numbers(screen));
			Assert.Contains("StateGuide.upperMessageLabel: 1つずつ[+]を\\n選択してみよう", UserInfoJobTests.TapGuide(game, 1));
			UserInfoJobTests.TapGuide(game, 2);
			// Each operation joins two numbers into one, so the list shrinks by one: 1 + 2 = 3
			// leaves 3, 4, 3, and then 3 + 3 = 6 leaves 4, 6.
			Assert.Equal(new[] { 3, 4, 3 }, BattleJobTests.Numbers(BattleJobTests.Operate(game, 1, '+', 2)));
			Assert.Equal(new[] { 4, 6 }, BattleJobTests.Numbers(BattleJobTests.Operate(game, 1, '+', 3)));
			// The last step, 4 + 6 = 10, completes the combo of three operations.
			BattleJobTests.Operate(game, 1, '+', 2);
			screen = Attack(game);
			// The 1.3 weight comes from using all four numbers in one 10.
			Assert.Contains("StateQuestCombo.comboAttackWeightLabel: > 攻撃 x1.3", screen);
			Assert.Contains("StateGuide.upperMessageLabel: おめでとう！\\n4つの数字で\\n10ができたね！", screen);
			Assert.Contains("StateGuide.upperMessageLabel: 数字を4つ使って\\n10を作ると", UserInfoJobTests.TapGuide(game, 1));
			Assert.Contains("StateGuide.upperMessageLabel: コンボがつながって\\nダメージ&スコアUP！", UserInfoJobTests.TapGuide(game, 1));

			// The battle's end is saved (quest_save); the third part's dialog, then the result.
			Reply(game, "quest_save");
			screen = UserInfoJobTests.TapGuide(game, 1);
			Assert.Equal("quest_save", game.Calls().Last());
			var save = game.Server.Requests.Last().Fields;
			// The quest_save request sends location 0, quest 0 and the score 999 that the result
			// then shows.
			Assert.Equal(new[] { "0", "0", "999" }, new[] { save["location_id"], save["quest_id"], save["score"] });
			Assert.Contains("StateDialogTutorialProgress.messageLabel: チュートリアル 3 / 5\\nクリスタル3つめGET!", screen);
			Assert.DoesNotContain("StateGuide", screen);
			screen = Close(game, 3);
			Assert.StartsWith("state: QuestResult", screen);
			Assert.Equal(4, UserMapModel.Instance.Get(true).tutorialProgress);
			Assert.Contains("StateDialog.message: クリスタルGET!", screen);
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 1", "touch", "wait 1", "release", "screen");
			Assert.Contains("StateQuestResult.scoreLabel: 999", screen);
			Assert.Contains("StateQuestResult.totalScoreLabel: 999", screen);
			Assert.Contains("StateQuestResult.questLabel: はじまりの広場はじめてのおでかけ", screen);

			// The master challenge's tutorial: one marker is bet, quest_god makes the player master.
			screen = game.Do("wait 1", "send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 1",
				"send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 3", "screen");
			Assert.StartsWith("state: QuestGod", screen);
			// The master's 998 is one below the player's 999, and the challenge that follows makes
			// the player master.
			Assert.Contains("StateQuestGod.stateChallengeGodScoreLabel: 998", screen);
			Assert.Contains("StateQuestGod.stateChallengeScoreLabel: 999", screen);
			Assert.Contains("StateGuide.upperMessageLabel: おでかけ成功すると\\nちいきのマスターと", screen);
			Assert.Contains("StateGuide.upperMessageLabel: ためしにマーカーを\\nベットしてみよう！", UserInfoJobTests.TapGuide(game, 4));
			// One press of plus bets one marker, which the quest_god request sends as marker 1.
			screen = game.Do("send StateGuide.TapEvent", "send StateQuestGod.PlusPressEvent", "wait 1", "screen");
			Assert.Contains("StateQuestGod.stateChallengeTotalScoreLabel: 999", screen);
			Assert.Contains("StateGuide.upperMessageLabel: マスターに\\nチャレンジ！", screen);
			Reply(game, "quest_god");
			screen = game.Do("send StateQuestGod.ChallengePressEvent", "wait 1", "screen");
			var bet = game.Server.Requests.Last().Fields;
			// The "p" field carries the end point's name.
			Assert.Equal(new[] { "quest_god", "0", "0", "1" }, new[] { bet["p"], bet["location_id"], bet["quest_id"], bet["marker"] });
			Assert.Contains("StateDialogQuestGodResult.title: あなたがこの地域の\\nマスターになったよ", screen);
			Assert.Contains("StateDialogQuestGodResult.message: ヒノコのタマゴを手に入れた", screen);
			Assert.DoesNotContain("StateGuide", screen);

			// The fourth part's dialog, then the map at progress 5: its guide points at the name.
			screen = game.Do("send StateDialogQuestGodResult.OkButtonEvent", "send StateDialogQuestGodResult.destroy", "wait 1", "screen");
			Assert.Contains("StateDialogTutorialProgress.messageLabel: チュートリアル 4 / 5\\nクリスタル4つめGET!", screen);
			screen = Close(game, 5);
			Assert.StartsWith("state: Map", screen);
			Assert.Equal(5, UserMapModel.Instance.Get(true).tutorialProgress);
			// At progress 5 the map has no character, and only the guide remains.
			Assert.Null(Commands.Find("MapCharacter"));
			Assert.NotNull(Commands.Find("StateGuide"));
			Assert.Contains("StateGuide.upperMessageLabel: あなたのじょうほうは\\nここから確認できるよ", UserInfoJobTests.TapGuide(game, 1));
			Assert.Contains("StateHeader.nameLabel: ユーザーじょうほう", screen);

			// The header's name opens the user info page (user_info_start) and its guide.
			Reply(game, "user_info_start");
			screen = game.Do("send StateGuide.TapEvent", "send StateHeader.NameButtonEvent", "wait 3", "screen");
			Assert.StartsWith("state: UserInfo", screen);
			Assert.Equal("user_info_start", game.Calls().Last());
			Assert.Contains("StateUserInfo.libraryCountLabel: 5", screen);
			Assert.Contains("StateGuide.upperMessageLabel: ここではあなたの\\nマスターとずかんの\\nじょうほうを\\n見ることができるよ", screen);
			Assert.Contains("StateGuide.upperMessageLabel: マスターのじょうほうを\\n見てみよう！", UserInfoJobTests.TapGuide(game, 1));

			// The masters: the secret area and place, row 1 holds the tutorial's egg, ready.
			screen = game.Do("send StateGuide.TapEvent", "send StateUserInfo.GodButtonEvent", "wait 3", "screen");
			Assert.StartsWith("state: God", screen);
			Assert.Contains("Area.areaLabel: ひみつの地域", screen);
			Assert.Contains("StateGuide.upperMessageLabel: さきほどおでかけした\\nちいきを選択しよう！", UserInfoJobTests.TapGuide(game, 1));
			screen = game.Do("send StateGuide.TapEvent", "send Area.PressEvent", "wait 2", "send Prefecture.PressEvent", "wait 2", "screen");
			Assert.Contains("StateGod.locationLabel1: ひみつのばしょ", screen);
			screen = game.Do("send StateGod.List1ButtonEvent", "wait 1", "screen");
			// The finish flag is raised once the egg's detail opens; by the time Home is reached
			// it is false again.
			Assert.True(UserMapModel.Instance.TutorialFinishFlag);
			Assert.Contains("StateDialogGodDetail.locationLabel: はじまりの広場マスター", screen);
			// A remaining time of 0 seconds means the egg is ready, so its OK button hatches it.
			Assert.Contains("StateDialogGodDetail.remainTimeLabel: 0秒", screen);
			Assert.Contains("StateGuide.upperMessageLabel: さきほどのおでかけで\\n手に入れたタマゴだよ", screen);
			Assert.Contains("StateGuide.upperMessageLabel: どうやらタマゴが\\n ふか したみたい", UserInfoJobTests.TapGuide(game, 5));

			// The hatch (user_info_save for location 0, quest 0), then Home through home_start.
			Reply(game, "user_info_save");
			screen = game.Do("send StateGuide.TapEvent", "send StateDialogGodDetail.OkButtonEvent", "wait 1", "screen");
			Assert.Contains("StateDialogGodGet.messageLabel: タマゴが ふか したよ！\\nポストに送られたみたい", screen);
			var hatch = game.Server.Requests.Last().Fields;
			// The hatch is saved for the tutorial's place, location 0 and quest 0.
			Assert.Equal(new[] { "user_info_save", "0", "0" }, new[] { hatch["p"], hatch["location_id"], hatch["quest_id"] });
			Reply(game, "home_start");
			screen = game.Do("send StateDialogGodGet.OkButtonEvent", "send StateDialogGodGet.destroy", "wait 5", "screen");
			Assert.StartsWith("state: Home", screen);
			Assert.Contains("StateDialogTutorialProgress.messageLabel: チュートリアル完了!", screen);
			// The present count of 1 is the hatched egg waiting in the post.
			Assert.Contains("StateHomeBar.presentCountLabel: 1", screen);
			Assert.DoesNotContain("StateGuide", screen);
			Assert.False(UserMapModel.Instance.TutorialFinishFlag);

			// The map_start calls are filtered out, so the list checks the order of the tutorial's
			// other requests.
			Assert.Equal(new[] { "master_data_version", "tutorial_start", "quest_start", "quest_save", "quest_god", "user_info_start",
				"user_info_save", "home_start" }, game.Calls().Where(c => c != "map_start"));
			UserMapModel.MapModel user = UserMapModel.Instance.Get(true);
			// After home_start the progress reads 0, and the user id is the one the replies gave.
			Assert.Equal(0, user.tutorialProgress);
			Assert.Equal(100001L, user.userId);
			// Closing the completion dialog leaves the player on Home.
			Assert.StartsWith("state: Home", Close(game, 1));
		}
	}
}
