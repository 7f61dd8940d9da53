using System.Linq;
using Garveto;
using UnityEngine;
using Xunit;

/// <summary>The boot jobs (gaps/jobs.md J01-J07) from the start, as a player drives them.</summary>
public class BootTests
{
	// J01, J02: a new player taps START, agrees to the terms; the master data are fetched and
	// stored, tutorial_start registers the player and the opening leads into the map's tutorial.
	[Fact]
	public void NewPlayerRegistersAndTheTutorialBegins()
	{
		using (var game = new GameRun())
		{
			Assert.Contains("StateTitle.userIdLabel: ID : -----------", game.Screen());
			string screen = game.Do("send StateTitle.StartPressEvent", "screen");
			Assert.Contains("StateDialogWebView.message: 規約に同意しますか？", screen);

			game.Do("send StateDialogWebView.OkButtonEvent", "wait 8");
			Assert.Equal(new[] { "master_data_version", "tutorial_start" }, game.Calls());
			Assert.Equal(1, LocalData.Instance.GetMasterDataVersion());
			Assert.Equal("はじまりの広場", MasterLocationListModel.Instance.Get(0).name);
			Assert.Equal(100001L, UserMapModel.Instance.Get().userId);

			screen = game.Do("screen", "send StateTutorial.OkButtonEvent", "screen");
			Assert.StartsWith("state: Tutorial", screen);
			Assert.Contains("チュートリアル 1 / 5", screen);

			screen = game.Do("send StateDialogTutorialProgress.OkButtonEvent", "send StateDialogTutorialProgress.destroy", "wait 5", "screen");
			Assert.StartsWith("state: Map", screen);
			Assert.Contains("StateGuide.upperMessageLabel: ここがあなたのいる\\nマップだよ", screen);
			Assert.Empty(EngineLoop.Errors);
		}
	}

	// J04: a player moves an account with a transfer code; the game starts again with it.
	static void Transfer(GameRun game)
	{
		game.Do("send StateTitle.TransferPressEvent", "send StateTransfer.OkButtonEvent");
		// The placeholder is refused: nothing is sent and it stays on the screen.
		Assert.Contains("StateTransfer.input: にゅうりょく", game.Screen());
		Assert.Empty(game.Calls());

		string screen = game.Do("type StateTransfer.input LM7K2Q9XA4", "send StateTransfer.OkButtonEvent", "wait 1", "screen");
		Assert.Contains("StateDialog.message: 引き継ぎ成功！", screen);
		Assert.Equal("LM7K2Q9XA4", game.Server.Requests.Last().Fields["transfer_code"]);

		screen = game.Do("send StateDialog.OkButtonEvent", "wait 1", "screen");
		Assert.Contains("StateTitle.userIdLabel: ID : 100001", screen);
	}

	// J04, J03: the returning player taps START and lands on Home through home_start.
	[Fact]
	public void TransferredPlayerReturnsToHome()
	{
		using (var game = new GameRun())
		{
			Transfer(game);
			string screen = game.Do("send StateTitle.StartPressEvent", "wait 8", "screen");
			Assert.Equal(new[] { "transfer_save", "master_data_version", "home_start" }, game.Calls());
			Assert.StartsWith("state: Home", screen);
			Assert.Contains("StateHeader.nameLabel: たびびと", screen);
			Assert.Equal("0.7.0", GameController.Instance.ReviewVersion);
		}
	}

	// J05: the opening replays from the title; a player past the tutorial then goes to the map.
	[Fact]
	public void OpeningReplaysFromTheTitle()
	{
		using (var game = new GameRun())
		{
			Transfer(game);
			game.Do("send StateTitle.StartPressEvent", "wait 8");
			game.Start();
			Assert.StartsWith("state: Tutorial", game.Do("send StateTitle.TutorialPressEvent", "wait 2", "screen"));
			Assert.StartsWith("state: Map", game.Do("send StateTutorial.OkButtonEvent", "wait 2", "screen"));
		}
	}

	// J06: the debug wipe empties the local user, so the next start is a new player's.
	[Fact]
	public void DebugWipeEmptiesTheLocalUser()
	{
		using (var game = new GameRun())
		{
			Transfer(game);
			Assert.Contains("StateDialog.message: データ初期化完了(デバッグ用)", game.Do("send StateTitle.GooglePlayServicePressEvent", "screen"));
			game.Start();
			Assert.Contains("StateTitle.userIdLabel: ID : -----------", game.Screen());
		}
	}

	// A server error code shows its message and the game returns to the title.
	[Fact]
	public void ServerErrorShowsItsMessageAndReturnsToTheTitle()
	{
		using (var game = new GameRun())
		{
			game.Reply("tutorial_start", "{\"error\":\"3\"}");
			string screen = game.Do("send StateTitle.StartPressEvent", "send StateDialogWebView.OkButtonEvent", "wait 8", "screen");
			Assert.Contains("StateDialog.message: 期間が過ぎました\\nタイトルに戻ります", screen);
			Assert.Equal(0L, UserMapModel.Instance.Get().userId);

			screen = game.Do("send StateDialog.OkButtonEvent", "wait 1", "screen");
			Assert.StartsWith("state: Title", screen);
			Assert.DoesNotContain("StateDialog.message", screen);
		}
	}

	// Maintenance stops the flow with the server's message.
	[Fact]
	public void MaintenanceShowsItsMessage()
	{
		using (var game = new GameRun())
		{
			game.Reply("tutorial_start", "{\"maintenance\":\"ただいまメンテナンス中です\"}");
			string screen = game.Do("send StateTitle.StartPressEvent", "send StateDialogWebView.OkButtonEvent", "wait 8", "screen");
			Assert.Contains("UIMaintenance(Clone): ただいまメンテナンス中です", screen);
			Assert.StartsWith("state: Title", screen);
		}
	}

	// An empty reply offers to send again; yes sends the same request again.
	[Fact]
	public void EmptyReplyOffersAResend()
	{
		using (var game = new GameRun())
		{
			string registered = System.IO.File.ReadAllText(System.IO.Path.Combine(game.ServerData, "tutorial_start.json"));
			game.Reply("tutorial_start", "");
			string screen = game.Do("send StateTitle.StartPressEvent", "send StateDialogWebView.OkButtonEvent", "wait 8", "screen");
			Assert.Contains("StateDialogYesNo.message: 通信に失敗しました\\n再送信しますか？", screen);

			game.Reply("tutorial_start", registered);
			screen = game.Do("send StateDialogYesNo.OkButtonEvent", "wait 8", "screen");
			Assert.Equal(new[] { "master_data_version", "tutorial_start", "tutorial_start" }, game.Calls());
			Assert.StartsWith("state: Tutorial", screen);
		}
	}
}
