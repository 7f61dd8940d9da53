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
		}
	}
}
