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

	// Prefabs whose scripts are not named by their path: the scripts the code reaches right after
	// loading them. "Class.field": what the blank object of that field carries, where the code
	// reaches components on it (GetComponent, or a clone of it); "Class.field" -> { "otherField" }: that
	// field's component sits on the object of another field (a GameObject the code shows and hides);
	// none: the prefab leaves the field empty (a reference the code sets while it runs).
	static readonly Dictionary<string, string[]> PrefabTable = new Dictionary<string, string[]> {
		{ "UIQuest", new[] { "StateQuest", "StateQuestNumber", "StateQuestSkill", "StateQuestCombo",
			"StateQuestHP", "StateQuestAttack", "StateQuestScore", "StateQuestBoard",
			"StateQuestCharacter", "StateQuestTutorial" } },
		// The 3-D part under the scene's uiRoot3D, seen by GameController.QuestCamera: the numbers and
		// particles are put under StateQuestCamera's object, the enemies are hit by rays from the quest
		// camera, the street view is drawn on StateQuestMap's meshes.
		{ "UIQuest3D", new[] { "StateQuestCamera", "StateQuestEnemy", "StateQuestMap" } },
		{ "UIHome", new[] { "StateHome", "StateHomeBar" } },
		{ "UIUserInfo", new[] { "StateUserInfo", "StateUserInfoSNS" } },
		{ "UIDialogYesNo", new[] { "StateDialogYesNo", "Animation" } },
		{ "UIDialogRetire", new[] { "StateDialogYesNo", "Animation" } },
		{ "UIDialogRankUp", new[] { "StateDialog" } },
		{ "UIDialogFirstClear", new[] { "StateDialog" } },
		{ "UIDialogHowToPlay", new[] { "StateDialog" } },
		{ "UITransferTitle", new[] { "StateTransfer" } },
		{ "UIDialogQuestGodWin", new[] { "StateDialogQuestGodResult" } },
		{ "UIDialogQuestGodLose", new[] { "StateDialogQuestGodResult" } },
		{ "UIQuestConfirmSubspecies", new[] { "StateQuestConfirmDeck" } },
		{ "UIMaintenance", new[] { "UILabel" } },
		{ "UIDialogTransaction", new[] { "StateDialogTransaction", "Animation" } },
		{ "StateLoginBonus.itemImageCharacter1", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageCharacter2", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageCharacter3", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageCharacter4", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageCharacter5", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageType1", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageType2", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageType3", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageType4", new[] { "UISprite" } },
		{ "StateLoginBonus.itemImageType5", new[] { "UISprite" } },
		{ "StateDialogMissionList.missionPrefab", new[] { "MissionListItem" } },
		{ "StateDialogRankingList.rankingItemPrefab", new[] { "RankingListItem" } },
		{ "StateDialogRankingRewardRankingList.rankingRewardPrefab", new[] { "RankingRewardRankingListItem" } },
		{ "StateDialogRankingRewardPointList.rankingRewardPrefab", new[] { "RankingRewardPointListItem" } },
		{ "StateDialogComboChallengeRewardList.comboChallengeRewardPrefab", new[] { "ComboChallengeRewardListItem" } },
		{ "StateCharacterDeck.deck", new[] { "Animation" } },
		{ "StateCharacterList.characterPrefab", new[] { "CharacterListItem" } },
		{ "StateDialogTitleList.titlePrefab", new[] { "TitleListItem" } },
		{ "StateQuestEnemy.enemy1", new[] { "UISprite" } },
		{ "StateQuestEnemy.enemy2", new[] { "UISprite" } },
		{ "StateQuestEnemy.enemy3", new[] { "UISprite" } },
		{ "StateQuestConfirmDeck.deck", new[] { "Animation" } },
		{ "StateHomeBar.travelChild1", new[] { "travelChildObject1" } },
		{ "StateHomeBar.travelChild2", new[] { "travelChildObject2" } },
		{ "StateHomeBar.travelChild3", new[] { "travelChildObject3" } },
		{ "StateHomeBar.travelChild4", new[] { "travelChildObject4" } },
		{ "StateHomeBar.travelChild5", new[] { "travelChildObject5" } },
		{ "StateQuest.Dialog", new string[0] },
		{ "StateQuestNumber.StockNumber", new string[0] },
		{ "StateQuestNumber.FirstNumber", new string[0] },
		{ "StateQuestEnemy.enemySprite1", new[] { "Collider" } },
		{ "StateQuestEnemy.enemySprite2", new[] { "Collider" } },
		{ "StateQuestEnemy.enemySprite3", new[] { "Collider" } },
		{ "Number/Number", new[] { "Number", "Collider" } },
		{ "Number/DamageLabel1", new[] { "DamageLabelScript" } },
		{ "Number/DamageLabel2", new[] { "DamageLabelScript" } },
		{ "Number/DamageLabel3", new[] { "DamageLabelScript" } },
		{ "Number/DamageLabel4", new[] { "DamageLabelScript" } },
		{ "Number/DamageLabel5", new[] { "DamageLabelScript" } },
		{ "Number/DamageLabel6", new[] { "DamageLabelScript" } },
	};

	public static Assembly Game
	{
		get { return typeof(SingletonMonoBehaviour<>).Assembly; }
	}

	public static Type GameType(string name)
	{
		return Game.GetType(name) ?? Game.GetType("Garveto." + name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name);
	}

	/// <summary>Builds the named scene; the game has one, "LM".</summary>
	public static void Build(string name)
	{
		EngineLoop.SceneBuilder = Build;
		EngineLoop.Prefabs.Clear();
		EngineLoop.Parts.Clear();
		EngineLoop.PartsOn.Clear();
		foreach (KeyValuePair<string, string[]> prefab in PrefabTable)
			if (prefab.Key.Contains(".") && prefab.Value.Length > 0 && GameType(prefab.Value[0]) == null)
				EngineLoop.PartsOn[prefab.Key] = prefab.Value[0];
			else
				(prefab.Key.Contains(".") ? EngineLoop.Parts : EngineLoop.Prefabs)[prefab.Key] = prefab.Value.Select(GameType).ToArray();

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
		// The fade's picture and label are inside the objects that the fade shows and hides, which
		// are hidden when the scene starts.
		Component fade = made.First(c => c.GetType().Name == "FadeManager");
		var fadeObjects = (GameObject)Field(fade, "fadeObjects");
		foreach (string part in new[] { "sprite", "earth", "loadingLabel" })
			((Component)Field(fade, part)).transform.SetParent(fadeObjects.transform);
		fadeObjects.SetActive(false);
		((GameObject)Field(fade, "fadeBackground")).SetActive(false);
		EngineLoop.EndSceneBuild();
	}

	static object Field(Component component, string name)
	{
		return component.GetType().GetField(name).GetValue(component);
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
