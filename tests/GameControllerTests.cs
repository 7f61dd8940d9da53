using System.IO;
using Garveto;
using UnityEngine;
using Xunit;

public class GameControllerTests
{
	static int Count(string sql)
	{
		var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
		return int.Parse(db.ExecuteQuery(sql).Rows[0]["n"].ToString());
	}

	[Fact]
	public void SceneStartSetsUpTheDatabaseAndANewStartKeepsTheUserTables()
	{
		string dir = TestScene.NewDataDir();
		Directory.Delete(Path.Combine(dir, "db"));
		Scene.Build("LM");
		EngineLoop.Frame();

		Assert.True(File.Exists(GameController.Instance.DB_PATH));
		// Every user and master table exists before the first screen reads one.
		Assert.Equal(1, Count("select count(*) as n from sqlite_master where name = 'user_map'"));
		Assert.Equal(1, Count("select count(*) as n from sqlite_master where name = 'master_travel'"));

		new SqliteDatabase(GameController.Instance.DB_PATH).ExecuteNonQuery("insert into user_deck (deck_id) values (?)", 3);
		EngineLoop.Reset();
		Scene.Build("LM");
		EngineLoop.Frame();

		Assert.Equal(1, Count("select count(*) as n from user_deck"));
		Assert.Empty(EngineLoop.Errors);
	}

	[Fact]
	public void OverlaysShowOnlyWhenTheScreensAskForThem()
	{
		TestScene.NewDataDir();
		Scene.Build("LM");
		EngineLoop.Frame();
		Assert.Null(StateHeader.Instance);

		GameController.Instance.setHeaderObject(true);
		Assert.True(StateHeader.Instance.gameObject.activeInHierarchy);
		GameController.Instance.setHeaderObject(false);
		Assert.False(StateHeader.Instance.gameObject.activeInHierarchy);
	}
}
