using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game as README starts it, in-process: the game server stand-in on a free loopback port
/// with a copy of the data that the repo ships, a fresh data folder (a new install), scene "LM"
/// built by the host, and the host's commands.
/// </summary>
public sealed class GameRun : IDisposable
{
	public readonly GameServer.Server Server;
	public readonly string ServerData;
	public readonly string DataDir;
	readonly StringWriter output = new StringWriter();
	readonly Commands commands;

	public GameRun(string location = "35.6812,139.7671")
	{
		ServerData = Path.Combine(Path.GetTempPath(), "lm-server-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(ServerData);
		foreach (string file in Directory.GetFiles(ShippedData()))
			File.Copy(file, Path.Combine(ServerData, Path.GetFileName(file)));
		Server = new GameServer.Server(ServerData);
		int port = Server.Start(0);
		Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + port);
		Environment.SetEnvironmentVariable("GAME_LOCATION", location);
		DataDir = TestScene.NewDataDir();
		commands = new Commands(output);
		Start();
	}

	public static string ShippedData()
	{
		for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string data = Path.Combine(dir.FullName, "stubs", "GameServer", "data");
			if (Directory.Exists(data)) return data;
		}
		throw new DirectoryNotFoundException("stubs/GameServer/data");
	}

	/// <summary>Starts the game (again, on the same data folder, as a player reopening the app)
	/// and lets the title come up.</summary>
	public void Start()
	{
		EngineLoop.Reset();
		// A new process starts with the game's static state new: the guide's queue is empty.
		StateGuide.GuideQueue.Clear();
		Scene.Build("LM");
		EngineLoop.Run(1);
	}

	/// <summary>Runs the host's commands; returns what they printed (the screens asked for).</summary>
	public string Do(params string[] lines)
	{
		output.GetStringBuilder().Clear();
		foreach (string line in lines)
			commands.Execute(line);
		return output.ToString();
	}

	/// <summary>A returning player: the account of the data's transfer code moves in, the game
	/// starts again and START lands on Home through home_start. Returns the screen.</summary>
	public string ToHome()
	{
		return Do("send StateTitle.TransferPressEvent", "type StateTransfer.input LM7K2Q9XA4", "send StateTransfer.OkButtonEvent",
			"wait 1", "send StateDialog.OkButtonEvent", "wait 1", "send StateTitle.StartPressEvent", "wait 8", "screen");
	}

	public string Screen()
	{
		return Do("screen");
	}

	/// <summary>Replaces the server's reply for an end point (the data are input).</summary>
	public void Reply(string endPoint, string json)
	{
		File.WriteAllText(Path.Combine(ServerData, endPoint + ".json"), json);
	}

	/// <summary>A server error (error 3) from the end point during the steps: its dialog says so,
	/// and its OK loads the scene again for the title, which shows nothing of screenClass. The end
	/// point's reply is put back.</summary>
	public void ErrorToTitle(string endPoint, string screenClass, params string[] steps)
	{
		string reply = File.ReadAllText(Path.Combine(ServerData, endPoint + ".json"));
		Reply(endPoint, "{\"error\":\"3\"}");
		Assert.Contains("StateDialog.message: 期間が過ぎました\\nタイトルに戻ります", Do(steps.Concat(new[] { "screen" }).ToArray()));
		string screen = Do("send StateDialog.OkButtonEvent", "wait 1", "screen");
		Reply(endPoint, reply);
		Assert.StartsWith("state: Title", screen);
		Assert.DoesNotContain(screenClass, screen);
	}

	/// <summary>The end points the game called, in order.</summary>
	public string[] Calls()
	{
		return Server.Requests.Where(r => r.EndPoint != null).Select(r => r.EndPoint).ToArray();
	}

	/// <summary>Stops the server; the game must have thrown nothing (Unity would have logged it).</summary>
	public void Dispose()
	{
		Server.Stop();
		var errors = EngineLoop.Errors.ToArray();
		EngineLoop.Reset();
		Assert.Empty(errors);
	}
}
