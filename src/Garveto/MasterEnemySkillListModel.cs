/*
 * Copies enemy skill master data from a decoded JSON dictionary into the master_enemy_skill table
 * of the same local SQLite file, and reads it back as structs. Set first calls CreateTable, which
 * drops the table by default, and then inserts one row per entry that has an id. GetAll and Get
 * select from the table and parse each column back. Every method opens its own SqliteDatabase on
 * the path, so nothing is kept between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using P31RestKit;
using MiniJSON;

namespace Garveto {
	public class MasterEnemySkillListModel : SingletonMonoBehaviour<MasterEnemySkillListModel>
	{
		/// <summary>
		/// These are the numeric codes held in the skill_type column; the struct stores skillType
		/// as a plain int, so a cast is needed to compare it with these values.
		/// </summary>
		public enum SkillType {
			FixedAttack = 1, 	// 固定値ダメージ
			FixedHeal = 2, 		// 固定値回復
			OwnDamage = 3, 		// 自傷ダメージ
			PercentageAttack = 4 // 割合ダメージ
		}
		
	    /// <summary>
	    /// One master_enemy_skill row; value1 is stored in an int column and value2 in a real
	    /// column.
	    /// </summary>
	    public struct MasterEnemySkillModel
	    {
	        public int enemySkillId;
	        public int skillType;
	        public int value1;
	        public float value2;
	        public string name;
	    }
	    
		
	    /// <summary>
	    /// Same singleton rule as the enemy model: a second copy removes its component, and the
	    /// kept one persists across scene loads.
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
		/// The default drops the existing rows; passing false keeps them.
		/// </summary>
		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			
			if (drop) {
				string sqlQueryDrop = "drop table if exists master_enemy_skill";
				sqliteDB.ExecuteQuery (sqlQueryDrop);
			}
			
			string sqlQuery = "create table if not exists master_enemy_skill(enemy_skill_id int, skill_type int, value1 int, value2 real, name text, primary key(enemy_skill_id))";
			sqliteDB.ExecuteQuery (sqlQuery);
			
			return;
		}
	
		public void Set(Dictionary<string, object> master_enemy_skill_objects)
		{
			// Since CreateTable drops by default, the table ends up holding only this call's
			// entries; a repeated enemy_skill_id keeps the last one written.
			CreateTable ();
			
			SqliteDatabase sqliteDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
		
			foreach (object m in master_enemy_skill_objects.Values)
			{
				Dictionary<string, object> model = (Dictionary<string, object>)m;
				
				// Entries without enemy_skill_id are skipped; the remaining keys are indexed
				// directly, so a missing one throws KeyNotFoundException.
				if (model.ContainsKey ("enemy_skill_id")) {
					// The name is wrapped in double quotes, with embedded quotes doubled, so it
					// stays one literal.
					string insertQuery = "insert or replace into master_enemy_skill (enemy_skill_id, skill_type, value1, value2, name) " + 
						"values(" + 
						SqlInteger(model ["enemy_skill_id"]) + ", " +
						SqlInteger(model ["skill_type"]) + ", " +
						SqlInteger(model ["value1"]) + ", " +
						SqlReal(model ["value2"]) + ", \"" +
						Convert.ToString(model ["name"]).Replace("\"", "\"\"") + "\")";
					sqliteDB.ExecuteNonQuery (insertQuery);		
				}
			}			
			return;
		}
		
		/// <summary>
		/// Returns all rows keyed by enemy_skill_id; value2 comes back through float.Parse, so a
		/// double stored at full precision is narrowed to float.
		/// </summary>
		public Dictionary<int, MasterEnemySkillModel> GetAll()
		{
			Dictionary<int, MasterEnemySkillModel> result = new Dictionary<int, MasterEnemySkillModel>();
			SqliteDatabase sqliteDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			
			string sqlQuery = "select * from master_enemy_skill";			
			DataTable dt = sqliteDB.ExecuteQuery(sqlQuery);
			
			foreach (DataRow dr in dt.Rows) 
			{
				MasterEnemySkillModel model = new MasterEnemySkillModel();
				model.enemySkillId = int.Parse(dr["enemy_skill_id"].ToString());
				model.skillType = int.Parse(dr["skill_type"].ToString());
				model.value1 = int.Parse(dr["value1"].ToString());
				model.value2 = float.Parse(dr["value2"].ToString());
				model.name = dr["name"].ToString();
				result.Add(model.enemySkillId, model);	
			}
			return result;
		}
		
		/// <summary>
		/// With no matching row, the struct keeps its defaults: zeros and a null name.
		/// </summary>
		public MasterEnemySkillModel Get(int enemy_skill_id)
		{
			MasterEnemySkillModel model = new MasterEnemySkillModel();
			SqliteDatabase sqliteDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			
			string sqlQuery = "select * from master_enemy_skill where enemy_skill_id = " + enemy_skill_id.ToString();
			DataTable dt = sqliteDB.ExecuteQuery(sqlQuery);
			
			foreach (DataRow dr in dt.Rows) 
			{
				model.enemySkillId = int.Parse(dr["enemy_skill_id"].ToString());
				model.skillType = int.Parse(dr["skill_type"].ToString());
				model.value1 = int.Parse(dr["value1"].ToString());
				model.value2 = float.Parse(dr["value2"].ToString());
				model.name = dr["name"].ToString();
			}
			return model;
		}

		/// <summary>
		/// Rounds a fractional number to a whole value and turns null into 0 before writing it as
		/// an integer literal.
		/// </summary>
		private static string SqlInteger(object value)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The "R" format writes a double as text that parses back to the same value, so 0.1 stays
		/// "0.1"; invariant culture keeps the decimal separator a period.
		/// </summary>
		private static string SqlReal(object value)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
		}

	}
}
