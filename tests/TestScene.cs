using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Gives each test a fresh data folder (GAME_DATA_DIR with its db/ folder) and an empty scene.</summary>
public static class TestScene
{
	public static string NewDataDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "lm-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "db"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		EngineLoop.Reset();
		return dir;
	}

	public static T Add<T>() where T : MonoBehaviour
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}
}
