/*
 * Copies enemy master data from a decoded JSON dictionary into the master_enemy table of a local
 * SQLite file under the persistent data path, and reads it back as structs. Set and MultiSet both
 * start by calling CreateTable with its default drop, so each import wipes the table before the
 * new rows are written. GetAll and Get query that table and parse each column with int.Parse. The
 * comma-joined attack id column goes through ParseEnemyAttackIds. Every method opens its own
 * SqliteDatabase on the same path, so the component keeps no connection state between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using P31RestKit;
using MiniJSON;

namespace Garveto {
	public class MasterEnemyListModel : SingletonMonoBehaviour<MasterEnemyListModel>
	{
		/// <summary>
		/// One master_enemy row; enemyAttackIds holds the parsed form of the comma-joined
		/// enemy_attack_ids text column.
		/// </summary>
		public struct MasterEnemyModel
		{
			public int enemyId;
			public int characterId;
			public int hp;
			public int attack;
			public int defense;
			public List<int> enemyAttackIds;
		}
		
	    /// <summary>
	    /// Only the component that matches Instance is kept, and it survives scene loads; any other
	    /// copy destroys itself, the component only and not its GameObject.
	    /// </summary>
	    public void Awake()
	    {
	        if (this != Instance)
	        {
	            Destroy(this);
	            return;
	        }		
	        DontDestroyOnLoad(this.gameObject);
	    }
		
		/// <summary>
		/// With drop true the existing rows are discarded; with false an existing table is left as
		/// it is.
		/// </summary>
		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			
			if (drop) {
				string sqlQueryDrop = "drop table if exists master_enemy";
				sqliteDB.ExecuteQuery (sqlQueryDrop);
			}
			
			string sqlQuery = "create table if not exists master_enemy(enemy_id int, character_id int, hp int, attack int, defense int, enemy_attack_ids text, primary key(enemy_id))";
			sqliteDB.ExecuteQuery (sqlQuery);
			return;
		}

		// Insert or replace 
		public void Set(Dictionary<string, object> master_enemy_objects)
		{
			// Because CreateTable drops by default, rows absent from master_enemy_objects do not
			// survive this call; a repeated enemy_id keeps the last one written, since insert or
			// replace works on the primary key.
			CreateTable ();
			
			SqliteDatabase sqliteDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
	
			foreach (object m in master_enemy_objects.Values)
			{
				Dictionary<string, object> model = (Dictionary<string, object>)m;
			
				// Entries without enemy_id are skipped, but the other five keys are indexed with
				// no check, so a missing one throws KeyNotFoundException.
				if (model.ContainsKey ("enemy_id")) {
					// Embedded double quotes in the attack id text are doubled so the value stays
					// inside one quoted literal.
					string insertQuery = "insert or replace into master_enemy (enemy_id, character_id, hp, attack, defense, enemy_attack_ids) " + 
						"values(" + 
						SqlInteger(model ["enemy_id"]) + ", " +
						SqlInteger(model ["character_id"]) + ", " +
						SqlInteger(model ["hp"]) + ", " +
						SqlInteger(model ["attack"]) + ", " +
						SqlInteger(model ["defense"]) + ", \"" +
						Convert.ToString(model ["enemy_attack_ids"]).Replace("\"", "\"\"") + "\")";
					sqliteDB.ExecuteNonQuery (insertQuery);		
				}
			}			
			return;
		}
		
		
		/// <summary>
		/// Writes the same rows as Set, but in batches of up to 500 values, one INSERT ... SELECT
		/// ... UNION SELECT ... statement per batch.
		/// </summary>
		public void MultiSet(Dictionary<string, object> master_enemy_objects)
		{
			CreateTable ();
			
			SqliteDatabase sqliteDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			
			// The float cast keeps the division from truncating: 1201 values give ceil(2.402) = 3
			// batches, while 0 values run no batch and leave the freshly recreated table empty.
			for(int step = 1; step <= Mathf.CeilToInt((float)master_enemy_objects.Values.Count / 500); step++){
				string sqlQuery = "insert or replace into master_enemy ";
				bool isFirstTime = true;
				int index = 0;
				foreach (object m in master_enemy_objects.Values)
				{
					index++;
					// Positions count every value, including those without enemy_id, so batch 2
					// always covers values 501 to 1000 whether or not each one yields a row.
					if(index <= (step - 1) * 500) continue;
					if((step * 500) < index) break;
					Dictionary<string, object> model = (Dictionary<string, object>)m;
				
					if (model.ContainsKey ("enemy_id")) {
						if(isFirstTime) {
							isFirstTime = false;
							sqlQuery += "SELECT ";
						}else{
							// UNION also merges identical rows within a batch into one.
							sqlQuery += "UNION SELECT ";							
						}
						string insertRecord = SqlInteger(model ["enemy_id"]) + ", " +
						SqlInteger(model ["character_id"]) + ", " +
						SqlInteger(model ["hp"]) + ", " +
						SqlInteger(model ["attack"]) + ", " +
						SqlInteger(model ["defense"]) + ", \"" +
						Convert.ToString(model ["enemy_attack_ids"]).Replace("\"", "\"\"") + "\" ";
						sqlQuery += insertRecord;
					}
				}
				sqlQuery += ";";
			
				sqliteDB.ExecuteNonQuery (sqlQuery);	
			}
			return;
		}
		
		/// <summary>
		/// Returns every row keyed by enemy_id; an empty table gives an empty dictionary.
		/// </summary>
		public Dictionary<int, MasterEnemyModel> GetAll()
		{
			Dictionary<int, MasterEnemyModel> result = new Dictionary<int, MasterEnemyModel>();
			SqliteDatabase sqliteDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			
			string sqlQuery = "select * from master_enemy";			
			DataTable dt = sqliteDB.ExecuteQuery(sqlQuery);
			
			foreach (DataRow dr in dt.Rows) 
			{
				MasterEnemyModel model = new MasterEnemyModel();
				model.enemyId = int.Parse(dr["enemy_id"].ToString());
				model.characterId = int.Parse(dr["character_id"].ToString());
				model.hp = int.Parse(dr["hp"].ToString());
				model.attack = int.Parse(dr["attack"].ToString());
				model.defense = int.Parse(dr["defense"].ToString());
				model.enemyAttackIds = ParseEnemyAttackIds(dr["enemy_attack_ids"].ToString());
				result.Add(model.enemyId, model);	
			}
			return result;
		}
		
		/// <summary>
		/// When no row matches, the struct keeps its defaults: zero for each int and null for
		/// enemyAttackIds.
		/// </summary>
		public MasterEnemyModel Get(int enemy_id)
		{
			MasterEnemyModel model = new MasterEnemyModel();
			SqliteDatabase sqliteDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			
			string sqlQuery = "select * from master_enemy where enemy_id = " + enemy_id.ToString();			
			DataTable dt = sqliteDB.ExecuteQuery(sqlQuery);
			
			foreach (DataRow dr in dt.Rows) 
			{
				model.enemyId = int.Parse(dr["enemy_id"].ToString());
				model.characterId = int.Parse(dr["character_id"].ToString());
				model.hp = int.Parse(dr["hp"].ToString());
				model.attack = int.Parse(dr["attack"].ToString());
				model.defense = int.Parse(dr["defense"].ToString());
				model.enemyAttackIds = ParseEnemyAttackIds(dr["enemy_attack_ids"].ToString());
			}
			return model;
		}

		/// <summary>
		/// Turns a JSON number or an integer string into a whole-number literal; a fractional
		/// number is rounded (12.7 becomes 13) and null becomes 0.
		/// </summary>
		private static string SqlInteger(object value)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Splits on commas and drops empty pieces, so "3,5,,7" yields [3, 5, 7] and an empty
		/// string yields an empty list; a non-numeric piece makes int.Parse throw.
		/// </summary>
		public List<int> ParseEnemyAttackIds(string enemy_attack_ids){
			List<int> intList = new List<int>();
			if(enemy_attack_ids != string.Empty){
				string[] stringIds = enemy_attack_ids.Split(new string[]{","}, StringSplitOptions.None);
				foreach(string stringId in stringIds){
					if(stringId != null && stringId != string.Empty){
						intList.Add(int.Parse(stringId));
					}
				}
			}
			return intList;
		}
	}
}
