using System.IO;
using System.Linq;
using Garveto;
using UnityEngine;
using Xunit;

/// <summary>The shop, point shop, etc. menu, how-to-play and system-response jobs
/// (gaps/jobs.md J51-J55) from the start, as a player drives them.</summary>
public class ShopEtcJobTests
{
	// A returning player on Home, the login bonus and the news closed.
	static void Home(GameRun game)
	{
		game.ToHome();
		game.Do("send StateLoginBonus.TouchEvent", "send StateLoginBonus.destroy", "wait 1", "send StateDialogWebView.OkButtonEvent", "wait 1");
	}

	// home_start's reply with other amounts in the player's purse.
	static void Purse(GameRun game, int crystal, int crystalFree, int point)
	{
		string json = File.ReadAllText(Path.Combine(GameRun.ShippedData(), "home_start.json"));
		game.Reply("home_start", json.Replace("\"crystal\": 3,", "\"crystal\": " + crystal + ",")
			.Replace("\"crystal_free\": 12,", "\"crystal_free\": " + crystalFree + ",").Replace("\"point\": 4800,", "\"point\": " + point + ","));
	}

	// The page the open web dialog shows.
	static string WebPage()
	{
		return EngineLoop.FindObjectsOfType(typeof(WebViewObject)).Cast<WebViewObject>().Last(v => v.visibility).url;
	}

	// J51: the store answers the purchase unpaid: it fails and nothing is credited; a purchase
	// the store approves (the test's own call) is saved by shop_save and credited.
	[Fact]
	public void BuyingCrystals()
	{
		using (var game = new GameRun())
		{
			Home(game);
			string screen = game.Do("send StateHeader.ShopButtonEvent", "wait 3", "send StateShop.BuyCrystalEvent2", "screen");
			Assert.StartsWith("state: Shop", screen);
			Assert.Contains("StateDialogTransaction.messageLabel: ¥ 480(クリスタル5個)\\nの商品を購入する？", screen);
			Assert.Contains("StateDialogTransaction.afterAmountLabel: 20", screen);

			screen = game.Do("send StateDialogTransaction.OkButtonEvent", "send StateDialogTransaction.destroy", "wait 1", "screen");
			Assert.Contains("StateDialog.message: 購入に失敗したよ(2)\\n\\nPaymentDeclined", screen);
			Assert.DoesNotContain("shop_save", game.Calls());
			Assert.Equal(3, UserMapModel.Instance.Get(true).crystal);

			UnityEngine.Purchasing.UnityPurchasing.ApproveNextPurchaseForTest();
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateShop.BuyCrystalEvent2",
				"send StateDialogTransaction.OkButtonEvent", "send StateDialogTransaction.destroy", "wait 1", "screen");
			Assert.Contains("StateDialogGet.message: 購入が完了したよ", screen);
			Assert.Contains("StateDialogGet.amountLabel: × 5", screen);
			Assert.Equal("shop_save", game.Calls().Last());
			Assert.Equal("2", game.Server.Requests.Last().Fields["shop_id"]);
			Assert.Equal(8, UserMapModel.Instance.Get(true).crystal);

			// A server error on the next purchase returns to the title with nothing of the shop over it.
			UnityEngine.Purchasing.UnityPurchasing.ApproveNextPurchaseForTest();
			game.ErrorToTitle("shop_save", "StateShop", "send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "send StateShop.BuyCrystalEvent2",
				"send StateDialogTransaction.OkButtonEvent", "send StateDialogTransaction.destroy", "wait 1");
		}
	}

	// J52: crystals are converted to miles through point_shop_save.
	[Fact]
	public void ConvertingCrystalsToMiles()
	{
		using (var game = new GameRun())
		{
			Home(game);
			string screen = game.Do("send StateHeader.PointShopButtonEvent", "wait 3", "screen");
			Assert.StartsWith("state: Point", screen);
			Assert.Contains("StatePoint.crystalLabel1: 1", screen);
			Assert.Contains("StatePoint.pointLabel1: 1000", screen);

			screen = game.Do("send StatePoint.BuyCrystalEvent1", "wait 1", "screen");
			Assert.Contains("StateDialogGet.message: クリスタルをマイルに変換したよ", screen);
			Assert.Contains("StateDialogGet.amountLabel: + 1000", screen);
			Assert.Equal("1", game.Server.Requests.Last().Fields["point_shop_id"]);
			UserMapModel.MapModel user = UserMapModel.Instance.Get(true);
			Assert.Equal(14, user.crystal + user.crystalFree);
			Assert.Equal(5800, user.point);
		}
	}

	// The purse's limits: no more than 99999 crystals are bought, and crystals are converted only
	// when there are enough and the miles stay within 999999; a refusal sends nothing.
	[Fact]
	public void ShopsRefuseBeyondThePurse()
	{
		using (var game = new GameRun())
		{
			Purse(game, 0, 3, 999500);
			Home(game);
			string screen = game.Do("send StateHeader.PointShopButtonEvent", "wait 3", "send StatePoint.BuyCrystalEvent2", "screen");
			Assert.Contains("StateDialog.message: クリスタルた足りないよ\\nショップで購入してね", screen);
			screen = game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StatePoint.BuyCrystalEvent1", "screen");
			Assert.Contains("StateDialog.message: これ以上マイルを持てないよ\\n使ってから交換してね", screen);

			Purse(game, 99990, 5, 4800);
			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateHeader.HomeButtonEvent", "wait 5",
				"send StateLoginBonus.TouchEvent", "send StateLoginBonus.destroy", "wait 1");
			screen = game.Do("send StateHeader.ShopButtonEvent", "wait 3", "send StateShop.BuyCrystalEvent2", "screen");
			Assert.Contains("StateDialog.message: これ以上クリスタルを持てないよ\\n使ってから購入してね", screen);
			Assert.DoesNotContain("StateDialogTransaction", screen);
			Assert.Equal(new[] { "transfer_save", "master_data_version", "home_start", "home_start" }, game.Calls());
			Assert.Equal(99995, UserMapModel.Instance.Get(true).crystal + UserMapModel.Instance.Get(true).crystalFree);
		}
	}

	// J53: the etc. menu's pages open in the web view; the transfer entry shows the player's own
	// code and the name entry the player's name.
	[Fact]
	public void EtcMenuPages()
	{
		using (var game = new GameRun())
		{
			Home(game);
			Assert.StartsWith("state: EtcMenu", game.Do("send StateFooter.EtcButtonEvent", "wait 3", "screen"));
			var pages = new[] {
				new[] { "LisencePressEvent", "ライセンス", "https://game.example/lm/webview/lisence.php" },
				new[] { "MailPressEvent", "お問い合わせ", "https://game.example/lm/webview/help.php" },
				new[] { "InformationPressEvent", "お知らせ", "https://game.example/lm/webview/information.php" },
				new[] { "LawCoinPressEvent", "専用通貨規約", "https://game.example/lm/webview/coin.php" },
				new[] { "LawPressEvent", "特別商取引法に基づく表記", "https://game.example/lm/webview/tokushoho.php" },
			};
			foreach (string[] page in pages)
			{
				Assert.Contains("StateDialogWebView.message: " + page[1], game.Do("send StateEtcMenu." + page[0], "screen"));
				Assert.Equal(page[2], WebPage());
				Assert.DoesNotContain("StateDialogWebView", game.Do("send StateDialogWebView.OkButtonEvent", "screen"));
			}

			string screen = game.Do("send StateEtcMenu.TransferPressEvent", "wait 1", "screen");
			Assert.Contains("StateTransfer.transferCode: LM7K2Q9XA4", screen);
			screen = game.Do("send StateTransfer.CancelButtonEvent", "send StateTransfer.destroy", "send StateEtcMenu.NamePressEvent", "wait 1", "screen");
			Assert.DoesNotContain("StateTransfer", screen);
			Assert.Contains("StateName.nameLabel: たびびと", screen);
			Assert.Contains("StateName.input: にゅうりょく", screen);

			// A transfer from this menu starts the game again at the title, with nothing of the menu over it.
			screen = game.Do("send StateName.CancelButtonEvent", "send StateName.destroy", "send StateEtcMenu.TransferPressEvent", "wait 1",
				"type StateTransfer.input LM7K2Q9XA4", "send StateTransfer.OkButtonEvent", "wait 1", "send StateDialog.OkButtonEvent", "wait 1", "screen");
			Assert.StartsWith("state: Title", screen);
			Assert.Empty(EngineLoop.FindObjectsOfType(typeof(StateEtcMenu)));
		}
	}

	// Opens a screen's how-to-play page in the web view and closes it.
	static void HowToPlay(GameRun game, string screen, string page)
	{
		Assert.Contains("StateDialogWebView.message: あそびかた", game.Do("send " + screen + ".HelpButtonEvent", "screen"));
		Assert.Equal("https://" + page, WebPage());
		Assert.DoesNotContain("StateDialogWebView", game.Do("send StateDialogWebView.OkButtonEvent", "screen"));
	}

	// J54: each screen's how-to-play page (the master battle's, QuestGod, after a quest).
	[Fact]
	public void HowToPlayPages()
	{
		using (var game = new GameRun())
		{
			Home(game);
			Assert.StartsWith("state: Ranking", game.Do("send StateHomeBar.EventButtonEvent", "wait 1", "send StateHomeBar.RankingDetailButtonEvent", "wait 3", "screen"));
			HowToPlay(game, "StateRanking", "game-api.example/lm/webview/how_to_play/ranking.php");
			game.Do("send StateHeader.HomeButtonEvent", "wait 5", "send StateLoginBonus.TouchEvent", "send StateLoginBonus.destroy", "wait 1");
			Assert.StartsWith("state: ComboChallenge", game.Do("send StateHomeBar.EventButtonEvent", "wait 1", "send StateHomeBar.ComboChallengeButtonEvent", "wait 3", "screen"));
			HowToPlay(game, "StateComboChallenge", "game.example/lm/webview/how_to_play/combo_challenge.php");

			game.Do("send StateFooter.CharacterButtonEvent", "wait 3", "send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy");
			Assert.StartsWith("state: CharacterDeck", game.Do("send StateCharacterMenu.CharacterDeckButtonEvent", "wait 3", "screen"));
			HowToPlay(game, "StateCharacterDeck", "app.example/lm/webview/how_to_play/deck.php");
			Assert.StartsWith("state: CharacterEnhance", game.Do("send StateCharacterDeck.BackButtonEvent", "wait 3", "send StateCharacterMenu.CharacterEnhanceButtonEvent", "wait 3", "screen"));
			HowToPlay(game, "StateCharacterEnhance", "game-server.example/lm/webview/how_to_play/enhance.php");
			Assert.StartsWith("state: CharacterEvolve", game.Do("send StateCharacterEnhance.BackButtonEvent", "wait 3", "send StateCharacterMenu.CharacterEvolveButtonEvent", "wait 3", "screen"));
			HowToPlay(game, "StateCharacterEvolve", "main.example/lm/webview/how_to_play/evolve.php");

			// The player's page opens its own how-to-play dialog.
			game.Do("send StateHeader.NameButtonEvent", "wait 3", "send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy", "send StateUserInfo.HelpButtonEvent");
			Assert.Equal("UIDialogHowToPlay(Clone)", Commands.Find("StateDialog").gameObject.name);
			Assert.StartsWith("state: God", game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateUserInfo.GodButtonEvent", "wait 3", "screen"));
			HowToPlay(game, "StateGod", "game-server.example/lm/webview/how_to_play/egg.php");

			// The master challenge's page, after a quest from the map and its result (its first
			// clear, rank up and day's first bonus closed).
			game.Do("send StateFooter.HomeButtonEvent", "wait 5", "send MapCharacter.OnMapCharacterPressEvent", "wait 1", "send StateQuestConfirm.OkButtonEvent",
				"send StateQuestConfirmDeck.OkButtonEvent", "wait 1", "send StateQuestConfirmDeck.destroy", "wait 3");
			BattleJobTests.Fight(game);
			Assert.StartsWith("state: QuestResult", BattleJobTests.Pass(game, 3));
			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "wait 1", "send StateDialog.OkButtonEvent", "send StateDialog.destroy",
				"wait 1", "touch", "wait 1", "release", "wait 1", "send StateQuestResult.OnPress", "wait 1", "send StateQuestResult.OnPress", "wait 1",
				"send StateQuestResult.OnPress", "wait 0.5", "send StateDialogGet.OkButtonEvent", "send StateDialogGet.destroy");
			Assert.StartsWith("state: QuestGod", game.Do("send StateQuestResult.OnPress", "wait 3", "screen"));
			HowToPlay(game, "StateQuestGod", "game-server.example/lm/webview/how_to_play/master.php");
		}
	}

	// J55: with the device's GPS off, Home and the map ask the player to turn it on; the map asks
	// the server about the default position.
	[Fact]
	public void GpsOffPrompt()
	{
		using (var game = new GameRun(location: null))
		{
			string screen = game.ToHome();
			Assert.StartsWith("state: Home", screen);
			Assert.Contains("StateDialog.message: 端末のGPS設定をONにすると\\nおでかけできるせかいが広がるよ！", screen);
			Assert.False(StateHomeBar.Instance.webViewObject.visibility);
			game.Do("send StateDialog.OkButtonEvent", "send StateDialog.destroy", "send StateLoginBonus.TouchEvent", "send StateLoginBonus.destroy", "wait 1", "send StateDialogWebView.OkButtonEvent", "wait 1");
			Assert.True(StateHomeBar.Instance.webViewObject.visibility);

			screen = game.Do("send StateFooter.HomeButtonEvent", "wait 5", "screen");
			Assert.StartsWith("state: Map", screen);
			Assert.Contains("StateDialog.message: 端末のGPS設定をONにすると\\nおでかけできるせかいが広がるよ！", screen);
			Assert.Equal("map_start", game.Calls().Last());
			Assert.Equal("35.65831", game.Server.Requests.Last().Fields["latitude"]);
		}
	}

	// J55: a server error code shows its dialog and returns to the title: the forced update opens
	// the store first, code 9 brings the server's user map; a PHP error is an unexpected error.
	[Fact]
	public void ServerErrorsReturnToTheTitle()
	{
		using (var game = new GameRun())
		{
			Home(game);
			Application.OpenedURL = null;
			game.Reply("point_shop_save", "{\"error\":\"10\"}");
			string screen = game.Do("send StateHeader.PointShopButtonEvent", "wait 3", "send StatePoint.BuyCrystalEvent1", "wait 1", "screen");
			Assert.Contains("StateDialog.message: バージョンが更新されました\\nストアで更新してください", screen);
			Assert.Equal(4800, UserMapModel.Instance.Get(true).point);
			Assert.Null(Application.OpenedURL);
			screen = game.Do("send StateDialog.OkButtonEvent", "wait 1", "screen");
			Assert.StartsWith("state: Title", screen);
			Assert.DoesNotContain("StatePoint", screen);
			Assert.Equal("https://goo.gl/m13xX2", Application.OpenedURL);

			string json = File.ReadAllText(Path.Combine(GameRun.ShippedData(), "home_start.json"));
			game.Reply("home_start", "{\"error\":\"9\"," + json.Substring(json.IndexOf("\"user_map\"")).Replace("\"transfer_version\": 1", "\"transfer_version\": 5"));
			screen = game.Do("send StateTitle.StartPressEvent", "wait 8", "screen");
			Assert.Contains("StateDialog.message: 不正なデータが送られました\\n引き継ぎをした場合は\\n引き継いだ端末でアクセスしてください", screen);
			Assert.Equal(5, UserMapModel.Instance.Get(true).transferVersion);
			Assert.StartsWith("state: Title", game.Do("send StateDialog.OkButtonEvent", "wait 1", "screen"));

			game.Reply("home_start", "<br />\n<b>Fatal error</b>");
			screen = game.Do("send StateTitle.StartPressEvent", "wait 8", "screen");
			Assert.Contains("StateDialog.message: 予期せぬエラーが発生しました\\nタイトルに戻ります", screen);
			Assert.Equal("5", game.Server.Requests.Last().Fields["transfer_version"]);
			Assert.StartsWith("state: Title", game.Do("send StateDialog.OkButtonEvent", "wait 1", "screen"));

			// A page that is not JSON at all (a proxy's) is one too.
			game.Reply("home_start", "502 Bad Gateway");
			screen = game.Do("send StateTitle.StartPressEvent", "wait 8", "screen");
			Assert.Contains("StateDialog.message: 予期せぬエラーが発生しました\\nタイトルに戻ります", screen);
		}
	}
}
