/*
 * Drives the game's own parse path end to end. NewScene builds the scene LM on a fresh data
 * directory and runs one engine frame. Parse then feeds a shipped reply file to
 * Model.Instance.ParseResponse, requires it to return true, and runs two more frames. The tests
 * query the singleton model instances and finally require that no engine errors were logged.
 */
using System.IO;
using System.Linq;
using Garveto;
using UnityEngine;
using Xunit;

/// <summary>The server's replies go through Model's parse path into the models, and the screens'
/// queries return what the replies hold.</summary>
public class ModelParseTests
{
	static void Parse(string file)
	{
		Assert.True(Model.Instance.ParseResponse(File.ReadAllText(Path.Combine(GameRun.ShippedData(), file))));
		// Two frames run after each parse and before any assert reads the models.
		EngineLoop.Run(2);
	}

	static void NewScene()
	{
		TestScene.NewDataDir();
		Scene.Build("LM");
		EngineLoop.Frame();
	}

	[Fact]
	public void MasterDataReachTheScreensQueries()
	{
		NewScene();
		Parse("master_data.json");

		var quests = MasterQuestListModel.Instance;
		// The quest's boss is the enemy of its last order: enemy 4 of quest 1.
		Assert.Equal(MasterEnemyListModel.Instance.Get(4).characterId, quests.GetBossCharacterId(quests.Get(1)));
		Assert.Equal(5, quests.Get(1).enemyObject.Count);
		Assert.True(quests.checkQuestCondition(quests.Get(1)));
		Assert.Equal(1, MasterRankingListModel.Instance.GetInSchedule().rankingId);
		Assert.Equal(500, MasterRankingRewardPointListModel.Instance.GetNext(1, 100).point);
		Assert.Equal(new[] { 2, 3 }, MasterRankingRewardPointListModel.Instance.GetByRankingId(1)[500].itemIds);
		Assert.Equal(4, MasterSearchListModel.Instance.GetInSchedule().Count);
		Assert.Equal(7, MasterLoginBonusListModel.Instance.GetAll().Count);
		// An empty Errors list means nothing was logged as an error during the parses or frames.
		Assert.Empty(EngineLoop.Errors);
	}

	[Fact]
	public void UserDataReachTheScreensQueries()
	{
		NewScene();
		Parse("master_data.json");
		// master_data.json is parsed before the user reply, in this order.
		Parse("home_start.json");

		var map = UserMapModel.Instance.Get();
		Assert.Equal("たびびと", map.name);
		Assert.Equal(1, map.deckId);
		var deck = UserDeckListModel.Instance.Get(map.deckId);
		Assert.Equal(17, UserCharacterListModel.Instance.Get(deck.stockId1).characterId);

		// Level, highest first (StateCharacterList.SortType.LEVEL_DESC).
		UserCharacterListModel.Instance.SetSortUserCharacterListModel((int)StateCharacterList.SortType.LEVEL_DESC);
		// Eight characters in descending level, with the three at level 1 last.
		Assert.Equal(new[] { 12, 8, 7, 5, 3, 1, 1, 1 },
			UserCharacterListModel.Instance.GetSortUserCharacterListModel().Select(p => p.Value.level));
		Assert.Equal(7, UserPresentListModel.Instance.GetAll().Count);
		Assert.Empty(EngineLoop.Errors);
	}
}
