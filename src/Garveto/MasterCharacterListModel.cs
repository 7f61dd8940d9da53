/*
 * Keeps the character master table in the SQLite file and also carries selection state (long-tap
 * time, deck order, return state, select type) for other code. Set drops and rebuilds
 * master_character from dictionaries of values, Get and GetAll map rows into MasterCharacterModel,
 * and the OnMemory methods cache one GetAll result so repeated lookups skip the database.
 * Character.cs reads type from Get to pick its frame sprite.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterCharacterListModel : SingletonMonoBehaviour<MasterCharacterListModel>
	{
		public float LongTapTime = 1.0f; // 長押しの判定を作る時間

		/// <summary>
		/// Selection state set and read by callers; the database methods here do not touch these
		/// fields.
		/// </summary>
		public int SelectDeckOrder;
		public State.GameState backState;

		public SelectType selectType;

		public enum SelectType
		{
			SINGLE,
			MULTI
		}

		public void Awake ()
		{
			// A second instance removes only this component and keeps its GameObject; the first
			// one survives scene loads.
			if (this != SingletonMonoBehaviour<MasterCharacterListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		void Start ()
		{
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// With drop false an existing table and its rows are kept, because the create uses if
			// not exists.
			if (drop) {
				string drop_sql = "drop table if exists master_character";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			// 18 columns with character_id as primary key; only name and
			// evolve_material_character_ids are text.
			string create_sql = "create table if not exists master_character(" +
				"character_id int, " +
				"name text, " +
				"area_id int, " +
				"rarity int, " +
				"type int, " +
				"cost int, " +
				"growth_id int, " +
				"max_level int, " +
				"default_hp int, " +
				"default_attack int, " +
				"default_time int, " +
				"default_heal int, " +
				"default_skill_id int, " +
				"enhance_exp int, " +
				"evolve_character_id int, " +
				"evolve_material_character_ids text, " +
				"evolve_point int, " +
				"sell_point int, " +
				"primary key(character_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_character_objects)
		{
			// The default drop=true empties the table first, so after Set it holds only this
			// batch.
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_character_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				// Entries lacking character_id are skipped; every other listed key must be present
				// or the dictionary indexer throws KeyNotFoundException, and a repeated id
				// replaces the earlier row.
				if (dict.ContainsKey ("character_id")) {
					// Column names and values are concatenated in the same order; numbers are
					// pasted as their ToString text, while the two text fields are wrapped in
					// double quotes after EscapeText. Adding a column means adding it to both
					// lists here and to CreateTable.
					string insert_sql = "insert or replace into master_character (" +
						"character_id, " +
						"name, " +
						"area_id, " +
						"rarity, " +
						"type, " +
						"cost, " +
						"growth_id, " +
						"max_level, " +
						"default_hp, " +
						"default_attack, " +
						"default_time, " +
						"default_heal, " +
						"default_skill_id, " +
						"enhance_exp, " +
						"evolve_character_id, " +
						"evolve_material_character_ids, " +
						"evolve_point, " +
						"sell_point" +
						") values(" +
						dict ["character_id"] + ", \"" +
						EscapeText (dict ["name"]) + "\", " +
						dict ["area_id"] + ", " +
						dict ["rarity"] + ", " +
						dict ["type"] + ", " +
						dict ["cost"] + ", " +
						dict ["growth_id"] + ", " +
						dict ["max_level"] + ", " +
						dict ["default_hp"] + ", " +
						dict ["default_attack"] + ", " +
						dict ["default_time"] + ", " +
						dict ["default_heal"] + ", " +
						dict ["default_skill_id"] + ", " +
						dict ["enhance_exp"] + ", " +
						dict ["evolve_character_id"] + ", \"" +
						EscapeText (dict ["evolve_material_character_ids"]) + "\", " +
						dict ["evolve_point"] + ", " +
						dict ["sell_point"] +
						")";
					sqliteDb.ExecuteNonQuery (insert_sql);
				}
			}
		}

		private static string EscapeText (object value)
		{
			// Doubles each double quote so the text stays inside its quoted literal: a"b becomes
			// a""b.
			return System.Convert.ToString (value).Replace ("\"", "\"\"");
		}

		/// <summary>
		/// Values stored in the type column; Character builds its frame sprite name as
		/// CharacterTypeFrame_ followed by this number.
		/// </summary>
		public static class CharacterType
		{
			public const int HI = 1;
			public const int MIZU = 2;
			public const int KUSA = 3;
			public const int KAMINARI = 4;
			public const int YAMI = 5;
			public const int SEI = 6;
		}

		/// <summary>
		/// One row of master_character; evolveMaterialCharacterIds is the parsed form of the
		/// comma-separated text column.
		/// </summary>
		public struct MasterCharacterModel
		{
			public int characterId;
			public string name;
			public int areaId;
			public int rarity;
			public int type;
			public int cost;
			public int growthId;
			public int maxLevel;
			public int defaultHp;
			public int defaultAttack;
			public int defaultTime;
			public int defaultHeal;
			public int defaultSkillId;
			public int enhanceExp;
			public int evolveCharacterId;
			public List<int> evolveMaterialCharacterIds;
			public int evolvePoint;
			public int sellPoint;
		}

		public MasterCharacterModel Get (int character_id)
		{
			MasterCharacterModel master_character;
			// When no row matches the struct stays default: every int is 0 and name and
			// evolveMaterialCharacterIds are null. Any non-integer text in an int column makes
			// int.Parse throw FormatException.
			master_character = new MasterCharacterModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_character where character_id = " + character_id.ToString ();
			DataTable table = sqliteDb.ExecuteQuery (sql);
			foreach (DataRow row in table.Rows) {
				master_character.characterId = int.Parse (row ["character_id"].ToString ());
				master_character.name = row ["name"].ToString ();
				master_character.areaId = int.Parse (row ["area_id"].ToString ());
				master_character.rarity = int.Parse (row ["rarity"].ToString ());
				master_character.type = int.Parse (row ["type"].ToString ());
				master_character.cost = int.Parse (row ["cost"].ToString ());
				master_character.growthId = int.Parse (row ["growth_id"].ToString ());
				master_character.maxLevel = int.Parse (row ["max_level"].ToString ());
				master_character.defaultHp = int.Parse (row ["default_hp"].ToString ());
				master_character.defaultAttack = int.Parse (row ["default_attack"].ToString ());
				master_character.defaultTime = int.Parse (row ["default_time"].ToString ());
				master_character.defaultHeal = int.Parse (row ["default_heal"].ToString ());
				master_character.defaultSkillId = int.Parse (row ["default_skill_id"].ToString ());
				master_character.enhanceExp = int.Parse (row ["enhance_exp"].ToString ());
				master_character.evolveCharacterId = int.Parse (row ["evolve_character_id"].ToString ());
				master_character.evolveMaterialCharacterIds = ParseEvolveMaterialCharacterIds (row ["evolve_material_character_ids"].ToString ());
				master_character.evolvePoint = int.Parse (row ["evolve_point"].ToString ());
				master_character.sellPoint = int.Parse (row ["sell_point"].ToString ());
			}
			
			return master_character;
		}

		public Dictionary<int, MasterCharacterModel> GetAll ()
		{
			// Keyed by characterId, which the primary key keeps unique, so Add never sees a
			// duplicate; each row is parsed the same way as in Get.
			Dictionary<int, MasterCharacterModel> master_character_list = new Dictionary<int, MasterCharacterModel> ();
			
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_character";
			DataTable table = sqliteDb.ExecuteQuery (sql);
			
			foreach (DataRow row in table.Rows) {
				MasterCharacterModel master_character;
				master_character = new MasterCharacterModel ();
				master_character.characterId = int.Parse (row ["character_id"].ToString ());
				master_character.name = row ["name"].ToString ();
				master_character.areaId = int.Parse (row ["area_id"].ToString ());
				master_character.rarity = int.Parse (row ["rarity"].ToString ());
				master_character.type = int.Parse (row ["type"].ToString ());
				master_character.cost = int.Parse (row ["cost"].ToString ());
				master_character.growthId = int.Parse (row ["growth_id"].ToString ());
				master_character.maxLevel = int.Parse (row ["max_level"].ToString ());
				master_character.defaultHp = int.Parse (row ["default_hp"].ToString ());
				master_character.defaultAttack = int.Parse (row ["default_attack"].ToString ());
				master_character.defaultTime = int.Parse (row ["default_time"].ToString ());
				master_character.defaultHeal = int.Parse (row ["default_heal"].ToString ());
				master_character.defaultSkillId = int.Parse (row ["default_skill_id"].ToString ());
				master_character.enhanceExp = int.Parse (row ["enhance_exp"].ToString ());
				master_character.evolveCharacterId = int.Parse (row ["evolve_character_id"].ToString ());
				master_character.evolveMaterialCharacterIds = ParseEvolveMaterialCharacterIds (row ["evolve_material_character_ids"].ToString ());
				master_character.evolvePoint = int.Parse (row ["evolve_point"].ToString ());
				master_character.sellPoint = int.Parse (row ["sell_point"].ToString ());
				master_character_list.Add (master_character.characterId, master_character);
			}
			
			return master_character_list;
		}

		/// <summary>
		/// Turns comma-separated text into ints, skipping empty pieces: "3,5,,7" gives [3,5,7] and
		/// an empty string gives an empty list, not null. A non-numeric piece makes int.Parse
		/// throw.
		/// </summary>
		public List<int> ParseEvolveMaterialCharacterIds (string evolve_material_character_ids)
		{
			List<int> material_character_ids = new List<int> ();
			if (evolve_material_character_ids != string.Empty) {
				string[] ids = evolve_material_character_ids.Split (new string[]{","}, System.StringSplitOptions.None);
				foreach (string id in ids) {
					if (id != null && id != string.Empty) {
						material_character_ids.Add (int.Parse (id));
					}
				}
			}
			return material_character_ids;
		}

		// SetAllOnMemory()によってＤＢを読み込まないリストを読み込むことができる
        private Dictionary<int, MasterCharacterModel> masterCharacterListModelOnMemory = null;

		/// <summary>
		/// Snapshots GetAll into memory; later Set calls are not reflected until this is called
		/// again.
		/// </summary>
		public void SetAllOnMemory ()
		{
			masterCharacterListModelOnMemory = this.GetAll ();
		}

		/// <summary>
		/// Returns null before SetAllOnMemory or after ReleaseAllOnMemory; callers receive the
		/// cached dictionary itself, so changes they make to it stay in the cache.
		/// </summary>
		public Dictionary<int, MasterCharacterModel> GetAllOnMemory ()
		{
			return masterCharacterListModelOnMemory;
		}

		/// <summary>
		/// Drops the cached reference so GetAllOnMemory returns null until the next SetAllOnMemory.
		/// </summary>
		public void ReleaseAllOnMemory ()
		{
			masterCharacterListModelOnMemory = null;
		}
	}
}
