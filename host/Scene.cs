using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds scene "LM" as the engine would load it: one GameObject per boot component of the game
/// (State, FadeManager, Model, ... GameController, the header, footer and loading overlays and every
/// data model), references between them wired as the scene's inspector wires them, every other
/// serialized field filled with a blank child object; Awake runs once all of them exist.
/// It also tells the engine stand-in which prefabs carry several of the game's components.
/// </summary>
public static class Scene
{
	static readonly string[] BootComponents = {
		"State", "FadeManager", "Model", "Garveto.AssetDownload", "LocalData", "SoundManager", "ExceptionManager",
		"GPSManager", "GoogleMapManager", "AdmobManager", "UnityAdsManager", "Garveto.UnityIAPManager",
		"Garveto.Database", "GameController", "StateHeader", "StateFooter", "StateNowLoading",
	};

	static readonly string[] DataModels = {
		"UserMapModel", "UserCharacterListModel", "UserCharacterHistoryListModel", "UserComboChallengeListModel",
		"UserDeckListModel", "UserGodListModel", "UserGodHistoryListModel", "UserMissionListModel",
		"UserPresentListModel", "UserQuestListModel", "UserQuestStockModel", "UserRankingListModel",
		"UserSearchListModel", "UserSearchTicketListModel", "UserTitleListModel", "UserTravelListModel",
		"QuestGodListModel", "MasterAreaListModel", "MasterCharacterListModel", "MasterComboChallengeListModel",
		"MasterComboChallengeRewardListModel", "MasterConstantsListModel", "MasterEnemyListModel",
		"MasterEnemyAttackListModel", "MasterEnemySkillListModel", "MasterGrowthListModel", "MasterItemListModel",
		"MasterLocationListModel", "MasterLoginBonusListModel", "MasterMissionListModel", "MasterPointShopListModel",
		"MasterPrefecturesListModel", "MasterQuestListModel", "MasterRankingListModel", "MasterRankingQuestListModel",
		"MasterRankingRewardPointListModel", "MasterRankingRewardRankingListModel", "MasterSearchListModel",
		"MasterShopListModel", "MasterSkillListModel", "MasterTitleListModel", "MasterTravelListModel",
	};

	// Saved inactive in the scene: GameController shows them (their Awake and Start wait until then).
	static readonly string[] Overlays = { "StateHeader", "StateFooter", "StateNowLoading" };

	// Prefabs whose scripts are not named by their path: the scripts the code reaches right after loading them.
	static readonly Dictionary<string, string[]> PrefabTable = new Dictionary<string, string[]> {
		{ "UIQuest", new[] { "StateQuest", "StateQuestNumber", "StateQuestEnemy", "StateQuestSkill", "StateQuestCombo",
			"StateQuestHP", "StateQuestAttack", "StateQuestScore", "StateQuestBoard", "StateQuestCamera", "StateQuestMap",
			"StateQuestCharacter", "StateQuestTutorial" } },
		{ "UIHome", new[] { "StateHome", "StateHomeBar" } },
		{ "UIUserInfo", new[] { "StateUserInfo", "StateUserInfoSNS" } },
		{ "UIDialogRetire", new[] { "StateDialogYesNo" } },
		{ "UIDialogRankUp", new[] { "StateDialog" } },
		{ "UIDialogFirstClear", new[] { "StateDialog" } },
		{ "UIDialogHowToPlay", new[] { "StateDialog" } },
		{ "UITransferTitle", new[] { "StateTransfer" } },
		{ "UIDialogQuestGodWin", new[] { "StateDialogQuestGodResult" } },
		{ "UIDialogQuestGodLose", new[] { "StateDialogQuestGodResult" } },
		{ "UIQuestConfirmSubspecies", new[] { "StateQuestConfirm" } },
		{ "UIMaintenance", new[] { "UILabel" } },
	};

	public static Assembly Game
	{
		get { return typeof(SingletonMonoBehaviour<>).Assembly; }
	}

	public static Type GameType(string name)
	{
		return Game.GetType(name) ?? Game.GetType("Garveto." + name);
	}

	/// <summary>Builds the named scene; the game has one, "LM".</summary>
	public static void Build(string name)
	{
		EngineLoop.SceneBuilder = Build;
		EngineLoop.Prefabs.Clear();
		foreach (KeyValuePair<string, string[]> prefab in PrefabTable)
			EngineLoop.Prefabs[prefab.Key] = prefab.Value.Select(GameType).Where(t => t != null).ToArray();

		EngineLoop.BeginSceneBuild();
		new GameObject("Main Camera").AddComponent<Camera>();
		var made = new List<Component>();
		foreach (string typeName in BootComponents.Concat(DataModels))
		{
			Type type = GameType(typeName);
			if (type == null) continue;
			var go = new GameObject(type.Name);
			if (Overlays.Contains(typeName)) go.SetActive(false);
			made.Add(go.AddComponent(type));
		}
		foreach (Component component in made)
		{
			Wire(component, made);
			EngineLoop.FillBlank(component);
		}
		EngineLoop.EndSceneBuild();
	}

	// A serialized field whose type is one of the scene's own components points at it.
	static void Wire(Component component, List<Component> made)
	{
		for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
				Component target = made.FirstOrDefault(c => c.GetType() == f.FieldType);
				if (target != null) f.SetValue(component, target);
			}
	}
}
