using System;
using UnityEngine;

/// <summary>
/// The program LM: loads scene "LM" as Unity would, runs the player loop, and reads a player's
/// touches from standard input (see Commands). Settings: GAME_SERVER, GAME_DATA_DIR, GAME_LOCATION.
/// End of input quits.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Scene.Build("LM");
		EngineLoop.Frame();
		var commands = new Commands(Console.Out);
		string line;
		while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
		{
			commands.Execute(line);
			Console.Out.Flush();
		}
		return 0;
	}
}
