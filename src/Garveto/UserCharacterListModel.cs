using UnityEngine;
using System;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The player's characters (stocks) in user_character, plus the selections the character screens
	/// keep between scenes: the sorted list, the enhance base and materials, the evolve base, the sell
	/// list, the stock shown in the detail view and the quest and search results.
	/// </summary>
	public class UserCharacterListModel : SingletonMonoBehaviour<UserCharacterListModel>
	{
		// クエスト前のデッキキャラ(結果画面の経験値ゲージ用)
		public UserCharacterModel userCharacterQuestResultBeforeModel1;
		public UserCharacterModel userCharacterQuestResultBeforeModel2;
		public UserCharacterModel userCharacterQuestResultBeforeModel3;
		public UserCharacterModel userCharacterQuestResultBeforeModel4;

		// クエスト・サーチで手に入れたキャラ
		public Dictionary<int, UserCharacterModel> userCharacterQuestResultListModel = new Dictionary<int, UserCharacterModel>();
		public Dictionary<int, UserCharacterModel> userCharacterSearchResultListModel = new Dictionary<int, UserCharacterModel>();

		// The stocks below are copies taken when they were chosen: a later MultiSet does not change
		// them, so the result dialogs can still show the values from before the server's update.
		private UserCharacterModel userCharacterStockModel;
		private UserCharacterModel userCharacterEnhanceStockModel;
		private UserCharacterModel userCharacterEvolveStockModel;
		private Dictionary<int, UserCharacterModel> userCharacterEnhanceMaterialListModel = new Dictionary<int, UserCharacterModel>();
		private Dictionary<int, UserCharacterModel> userCharacterSellListModel = new Dictionary<int, UserCharacterModel>();
		private List<KeyValuePair<int, UserCharacterModel>> sortUserCharacterListModel = new List<KeyValuePair<int, UserCharacterModel>>();

		public void Awake() {
			if (this != SingletonMonoBehaviour<UserCharacterListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// Dropped first, so every MultiSet replaces the whole list.
			var queryDrop = "drop table if exists user_character";
			db.ExecuteQuery(queryDrop);
			var query = "create table if not exists user_character("+
				"stock_id int, "+
				"character_id int, "+
				"level int, "+
				"exp int, "+
				"hp int, "+
				"attack int, "+
				"time int, "+
				"heal int, "+
				"skill_id int, "+
				"skill_level int, "+
				"is_locked int, "+
				"is_subspecies int, primary key(stock_id))";
			db.ExecuteQuery(query);
		}

		// データセット(まとめて挿入)
		public void MultiSet(Dictionary<string, object> user_character_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");

			var rows = new List<object[]>();
			foreach (object object_item in user_character_objects.Values) {
				Dictionary<string, object> user_character_object = (Dictionary<string, object>) object_item;
				// Entries without stock_id are skipped; any other missing field throws.
				if (user_character_object.ContainsKey("stock_id")) {
					var model = ReadJson(user_character_object);
					rows.Add(new object[] {
						model.stockId,
						model.characterId,
						model.level,
						model.exp,
						model.hp,
						model.attack,
						model.time,
						model.heal,
						model.skillId,
						model.skillLevel,
						model.isLocked ? 1 : 0,
						model.isSubspecies ? 1 : 0
					});
				}
			}

			var query = "insert or replace into user_character ("+
				"stock_id, "+
				"character_id, "+
				"level, "+
				"exp, "+
				"hp, "+
				"attack, "+
				"time, "+
				"heal, "+
				"skill_id, "+
				"skill_level, "+
				"is_locked, "+
				"is_subspecies) ";
			Database.MultiInsert(db, query, "?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?", rows, distinct: true);
		}

		// サーバーのキャラ1件をモデルに変換(is_newは結果リストだけが持つ)
		private static UserCharacterModel ReadJson(Dictionary<string, object> json) {
			var model = new UserCharacterModel();
			model.stockId=int.Parse(json["stock_id"].ToString());
			model.characterId=int.Parse(json["character_id"].ToString());
			model.level=int.Parse(json["level"].ToString());
			model.exp=int.Parse(json["exp"].ToString());
			model.hp=int.Parse(json["hp"].ToString());
			model.attack=int.Parse(json["attack"].ToString());
			model.time=int.Parse(json["time"].ToString());
			model.heal=int.Parse(json["heal"].ToString());
			model.skillId=int.Parse(json["skill_id"].ToString());
			model.skillLevel=int.Parse(json["skill_level"].ToString());
			model.isLocked=bool.Parse(json["is_locked"].ToString());
			model.isSubspecies=bool.Parse(json["is_subspecies"].ToString());
			return model;
		}

		// 1行をモデルに変換
		private static UserCharacterModel ReadModel(DataRow row) {
			var model = new UserCharacterModel();
			model.stockId=int.Parse(row["stock_id"].ToString());
			model.characterId=int.Parse(row["character_id"].ToString());
			model.level=int.Parse(row["level"].ToString());
			model.exp=int.Parse(row["exp"].ToString());
			model.hp=int.Parse(row["hp"].ToString());
			model.attack=int.Parse(row["attack"].ToString());
			model.time=int.Parse(row["time"].ToString());
			model.heal=int.Parse(row["heal"].ToString());
			model.skillId=int.Parse(row["skill_id"].ToString());
			model.skillLevel=int.Parse(row["skill_level"].ToString());
			model.isLocked=Convert.ToBoolean(int.Parse(row["is_locked"].ToString()));
			model.isSubspecies=Convert.ToBoolean(int.Parse(row["is_subspecies"].ToString()));
			return model;
		}

		// 全データをMapで取得(キーはstockId)
		public Dictionary<int, UserCharacterModel> GetAll() {
			var models = new Dictionary<int, UserCharacterModel>();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_character";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				var model = ReadModel(row);
				models.Add(model.stockId, model);
			}
			return models;
		}

		// user_characterを取得
		public UserCharacterModel Get(int stock_id) {
			// With no matching row (e.g. an empty deck slot, stock 0) every field is zero.
			var model = new UserCharacterModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_character where stock_id = ?";
			var dataTable = db.ExecuteQuery(query, stock_id);
			foreach (DataRow row in dataTable.Rows) {
				model = ReadModel(row);
			}
			return model;
		}

		//==============================
		// ソート
		//==============================
		/// <summary>
		/// Sorts all stocks by a StateCharacterList.SortType code; 0 means the order saved by the sort
		/// dialog (LocalData). Equal values keep the order of getting (stockId ascending).
		/// </summary>
		public void SetSortUserCharacterListModel(int sort_type) {
			if (sort_type == 0) {
				sort_type = SingletonMonoBehaviour<LocalData>.Instance.GetCharacterSort();
			}
			Dictionary<int, MasterCharacterListModel.MasterCharacterModel> masterModels = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.GetAll();
			var list = new List<KeyValuePair<int, UserCharacterModel>>(GetAll());
			list.Sort((a, b) => {
				int result = GetSortValue(a.Value, masterModels, sort_type).CompareTo(GetSortValue(b.Value, masterModels, sort_type));
				if (IsSortDescending(sort_type)) {
					result = -result;
				}
				if (result == 0) {
					result = a.Value.stockId.CompareTo(b.Value.stockId);
				}
				return result;
			});
			sortUserCharacterListModel = list;
		}

		private static int GetSortValue(UserCharacterModel model, Dictionary<int, MasterCharacterListModel.MasterCharacterModel> master_models, int sort_type) {
			MasterCharacterListModel.MasterCharacterModel masterModel;
			master_models.TryGetValue(model.characterId, out masterModel);
			switch (sort_type) {
			case (int)StateCharacterList.SortType.TYPE_ASC:
			case (int)StateCharacterList.SortType.TYPE_DESC:
				return masterModel.type;
			case (int)StateCharacterList.SortType.RARE_ASC:
			case (int)StateCharacterList.SortType.RARE_DESC:
				return masterModel.rarity;
			case (int)StateCharacterList.SortType.COST_ASC:
			case (int)StateCharacterList.SortType.COST_DESC:
				return masterModel.cost;
			case (int)StateCharacterList.SortType.LEVEL_ASC:
			case (int)StateCharacterList.SortType.LEVEL_DESC:
				return model.level;
			case (int)StateCharacterList.SortType.HP_ASC:
			case (int)StateCharacterList.SortType.HP_DESC:
				return model.hp;
			case (int)StateCharacterList.SortType.ATTACK_ASC:
			case (int)StateCharacterList.SortType.ATTACK_DESC:
				return model.attack;
			case (int)StateCharacterList.SortType.SKILL_ASC:
			case (int)StateCharacterList.SortType.SKILL_DESC:
				// Groups the same skill together, as skill level-ups need a material with the same skill.
				return model.skillId;
			default:
				// GET_ASC / GET_DESC: stock ids grow in the order the characters were got.
				return model.stockId;
			}
		}

		private static bool IsSortDescending(int sort_type) {
			switch (sort_type) {
			case (int)StateCharacterList.SortType.GET_DESC:
			case (int)StateCharacterList.SortType.TYPE_DESC:
			case (int)StateCharacterList.SortType.RARE_DESC:
			case (int)StateCharacterList.SortType.COST_DESC:
			case (int)StateCharacterList.SortType.LEVEL_DESC:
			case (int)StateCharacterList.SortType.HP_DESC:
			case (int)StateCharacterList.SortType.ATTACK_DESC:
			case (int)StateCharacterList.SortType.SKILL_DESC:
				return true;
			default:
				return false;
			}
		}

		public List<KeyValuePair<int, UserCharacterModel>> GetSortUserCharacterListModel() {
			return sortUserCharacterListModel;
		}

		// おでかけ前にソート済みリストを解放する
		public void ClearSortUserCharacterListModel() {
			sortUserCharacterListModel = new List<KeyValuePair<int, UserCharacterModel>>();
		}

		//==============================
		// レベル・経験値
		//==============================
		/// <summary>
		/// Level and gauge after adding add_exp to the stock's exp, capped at the master maxLevel.
		/// fillAmountMinExp and fillAmountMaxExp are the total exp at the start of nextLevel and of the
		/// level after it; at the max level all three values are int.MaxValue (the screens draw a full
		/// gauge).
		/// </summary>
		public UserCharacterLevelModel GetUserCharacterLevelModel(UserCharacterModel user_character_model, int add_exp) {
			var model = new UserCharacterLevelModel();
			MasterCharacterListModel.MasterCharacterModel masterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(user_character_model.characterId);
			MasterGrowthListModel.MasterGrowthModel growthModel = SingletonMonoBehaviour<MasterGrowthListModel>.Instance.Get(masterModel.growthId);

			long exp = (long)user_character_model.exp + add_exp;
			int level = user_character_model.level;
			while (level < masterModel.maxLevel && GetTotalExp(growthModel, level + 1) <= exp) {
				level++;
			}

			model.nextLevel = level;
			if (masterModel.maxLevel <= level) {
				model.fillAmountExp = int.MaxValue;
				model.fillAmountMinExp = int.MaxValue;
				model.fillAmountMaxExp = int.MaxValue;
			} else {
				model.fillAmountExp = (int)Math.Min(exp, int.MaxValue);
				model.fillAmountMinExp = (int)Math.Min(GetTotalExp(growthModel, level), int.MaxValue);
				model.fillAmountMaxExp = (int)Math.Min(GetTotalExp(growthModel, level + 1), int.MaxValue);
			}
			return model;
		}

		/// <summary>
		/// Total exp needed to reach the level from level 1. The master data give only a default and
		/// a ratio; they are taken as: going from level L to L+1 costs requiredExpDefault +
		/// requiredExpRatio * (L - 1). For example default 100, ratio 10: level 2 at 100, level 3 at
		/// 210, level 4 at 330.
		/// </summary>
		private static long GetTotalExp(MasterGrowthListModel.MasterGrowthModel growth_model, int level) {
			long steps = level - 1;
			return steps * growth_model.requiredExpDefault + growth_model.requiredExpRatio * steps * (steps - 1) / 2;
		}

		//==============================
		// 詳細表示のストック
		//==============================
		public UserCharacterModel GetStock() {
			return userCharacterStockModel;
		}

		public void SetStock(int stock_id) {
			userCharacterStockModel = this.Get(stock_id);
		}

		//==============================
		// 強化
		//==============================
		public UserCharacterModel GetEnhanceStock() {
			return userCharacterEnhanceStockModel;
		}

		public void SetEnhanceStock(int stock_id) {
			userCharacterEnhanceStockModel = this.Get(stock_id);
		}

		public void DeleteEnhanceStock() {
			userCharacterEnhanceStockModel = new UserCharacterModel();
		}

		// キーはstockId
		public Dictionary<int, UserCharacterModel> GetEnhanceMaterialList() {
			return userCharacterEnhanceMaterialListModel;
		}

		public void AddEnhanceMaterialList(int stock_id) {
			userCharacterEnhanceMaterialListModel[stock_id] = this.Get(stock_id);
		}

		public void DeleteEnhanceMaterialList(int stock_id) {
			userCharacterEnhanceMaterialListModel.Remove(stock_id);
		}

		public void DeleteAllEnhanceMaterialList() {
			userCharacterEnhanceMaterialListModel = new Dictionary<int, UserCharacterModel>();
		}

		//==============================
		// 進化
		//==============================
		public UserCharacterModel GetEvolveStock() {
			return userCharacterEvolveStockModel;
		}

		public void SetEvolveStock(int stock_id) {
			userCharacterEvolveStockModel = this.Get(stock_id);
		}

		public void DeleteEvolveStock() {
			userCharacterEvolveStockModel = new UserCharacterModel();
		}

		//==============================
		// 売却
		//==============================
		// キーはstockId
		public Dictionary<int, UserCharacterModel> GetSellList() {
			return userCharacterSellListModel;
		}

		public void AddSellList(int stock_id) {
			userCharacterSellListModel[stock_id] = this.Get(stock_id);
		}

		public void DeleteSellList(int stock_id) {
			userCharacterSellListModel.Remove(stock_id);
		}

		public void DeleteAllSellList() {
			userCharacterSellListModel = new Dictionary<int, UserCharacterModel>();
		}

		//==============================
		// クエスト・サーチの結果
		//==============================
		public Dictionary<int, UserCharacterModel> GetQuestResultList() {
			return userCharacterQuestResultListModel;
		}

		// response["user_character_stock"]: the characters got in the quest, replacing the last ones
		public void SetQuestResultList(Dictionary<string, object> user_character_stock_objects) {
			userCharacterQuestResultListModel = ReadResultList(user_character_stock_objects);
		}

		public Dictionary<int, UserCharacterModel> GetSearchResultList() {
			return userCharacterSearchResultListModel;
		}

		// json["user_character_stock"]: the characters got in the search, replacing the last ones
		public void SetSearchResultList(Dictionary<string, object> user_character_stock_objects) {
			userCharacterSearchResultListModel = ReadResultList(user_character_stock_objects);
		}

		// Keyed by stockId in the order the server sent them; the result screens show them in that order.
		private static Dictionary<int, UserCharacterModel> ReadResultList(Dictionary<string, object> user_character_stock_objects) {
			var models = new Dictionary<int, UserCharacterModel>();
			foreach (object object_item in user_character_stock_objects.Values) {
				Dictionary<string, object> user_character_stock_object = (Dictionary<string, object>) object_item;
				var model = ReadJson(user_character_stock_object);
				model.isNew = bool.Parse(user_character_stock_object["is_new"].ToString());
				models[model.stockId] = model;
			}
			return models;
		}

		public struct UserCharacterModel {
			public int stockId;			// ストックID
			public int characterId;		// キャラクターID
			public int level;			// レベル
			public int exp;				// 経験値(累計)
			public int hp;				// HP
			public int attack;			// こうげき
			public int time;			// スキルタイム
			public int heal;			// 回復量
			public int skillId;			// スキルID
			public int skillLevel;		// スキルレベル
			public bool isLocked;		// お気に入り
			public bool isNew;			// 初ゲット(結果リストのみ)
			public bool isSubspecies;	// 亜種
		}

		public struct UserCharacterLevelModel {
			public int nextLevel;			// 経験値を足した後のレベル
			public int fillAmountExp;		// 経験値を足した後の累計経験値
			public int fillAmountMinExp;	// nextLevelになる累計経験値
			public int fillAmountMaxExp;	// nextLevel+1になる累計経験値
		}
	}
}
