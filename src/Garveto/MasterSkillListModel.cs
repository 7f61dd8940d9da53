/*
 * Stores the skill master data in SQLite and looks up one skill by id. MultiSet parses every entry
 * into a parameter array first, then hands them all to Database.MultiInsert with the column list
 * and one placeholder group instead of inserting row by row. Get reads the row back into
 * MasterSkillModel.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterSkillListModel : SingletonMonoBehaviour<MasterSkillListModel>
	{
		/// <summary>
		/// Uses the same keep-one-instance rule as the other list models; the kept object survives
		/// scene loads.
		/// </summary>
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterSkillListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_skill";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_skill(skill_id int, name text, description text, skill_type int, value1 int, value2 real, turn int, max_skill_level int, primary key(skill_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void MultiSet (Dictionary<string, object> master_skill_objects)
		{
			// Drops and recreates the table, so the new data replace all earlier skills.
			CreateTable ();

			List<object[]> rows = new List<object[]> ();
			foreach (object obj in master_skill_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				// Entries without skill_id are skipped, and any other missing key throws. value2
				// is parsed as double for the real column.
				if (dict.ContainsKey ("skill_id")) {
					rows.Add (new object[] {
						int.Parse (dict ["skill_id"].ToString ()),
						System.Convert.ToString (dict ["name"]),
						System.Convert.ToString (dict ["description"]),
						int.Parse (dict ["skill_type"].ToString ()),
						int.Parse (dict ["value1"].ToString ()),
						double.Parse (dict ["value2"].ToString ()),
						int.Parse (dict ["turn"].ToString ()),
						int.Parse (dict ["max_skill_level"].ToString ())
					});
				}
			}
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			Database.MultiInsert (sqliteDb, "insert or replace into master_skill (skill_id, name, description, skill_type, value1, value2, turn, max_skill_level) ", "?, ?, ?, ?, ?, ?, ?, ?", rows);
		}

		/// <summary>
		/// Holds no skill id; callers already know the id they passed to Get.
		/// </summary>
		public struct MasterSkillModel
		{
			public string name;
			public string description;
			public int skillType;
			public int value1;
			/// <summary>
			/// Stored as a double but read back with float.Parse, so it keeps only float precision.
			/// </summary>
			public float value2;
			public int turn;
			public int maxSkillLevel;
		}

		/// <summary>
		/// An unknown id returns a model with a null name and every number 0.
		/// </summary>
		public MasterSkillModel Get (int skill_id)
		{
			MasterSkillModel master_skill;
			master_skill = new MasterSkillModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_skill where skill_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, skill_id);
			// skill_id is the primary key, so the loop runs at most once; with no row, the model
			// keeps its defaults.
			foreach (DataRow row in table.Rows) {
				master_skill.name = row ["name"].ToString ();
				master_skill.description = row ["description"].ToString ();
				master_skill.skillType = int.Parse (row ["skill_type"].ToString ());
				master_skill.value1 = int.Parse (row ["value1"].ToString ());
				master_skill.value2 = float.Parse (row ["value2"].ToString ());
				master_skill.turn = int.Parse (row ["turn"].ToString ());
				master_skill.maxSkillLevel = int.Parse (row ["max_skill_level"].ToString ());
			}

			return master_skill;
		}
	}
}
