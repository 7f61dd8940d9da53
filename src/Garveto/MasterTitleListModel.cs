/*
 * Stores the title master data (id, name, description) in SQLite and returns one title by id.
 * MultiSet drops the table, collects every entry with a title_id into parameter arrays and inserts
 * them through Database.MultiInsert. Get reads one row back into MasterTitleModel.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterTitleListModel : SingletonMonoBehaviour<MasterTitleListModel>
	{
		/// <summary>
		/// Keeps only the instance SingletonMonoBehaviour reports and lets it outlive scene loads.
		/// </summary>
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterTitleListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_title";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			// With drop false, an existing table and its rows are left as they are.
			string create_sql = "create table if not exists master_title(title_id int, name text, description text, primary key(title_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void MultiSet (Dictionary<string, object> master_title_objects)
		{
			CreateTable ();

			List<object[]> rows = new List<object[]> ();
			foreach (object obj in master_title_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				// Entries lacking title_id are skipped, and a missing name or description throws
				// KeyNotFoundException. A null name is stored as an empty string by
				// Convert.ToString.
				if (dict.ContainsKey ("title_id")) {
					rows.Add (new object[] {
						int.Parse (dict ["title_id"].ToString ()),
						System.Convert.ToString (dict ["name"]),
						System.Convert.ToString (dict ["description"])
					});
				}
			}
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			Database.MultiInsert (sqliteDb, "insert or replace into master_title (title_id, name, description) ", "?, ?, ?", rows);
		}

		/// <summary>
		/// Names may hold line breaks; list screens strip them.
		/// </summary>
		public struct MasterTitleModel
		{
			public string name;
			public string description;
		}

		/// <summary>
		/// An unknown id returns a model with a null name.
		/// </summary>
		public MasterTitleModel Get (int title_id)
		{
			MasterTitleModel master_title;
			master_title = new MasterTitleModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_title where title_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, title_id);
			// The loop runs at most once, since title_id is the primary key.
			foreach (DataRow row in table.Rows) {
				master_title.name = row ["name"].ToString ();
				master_title.description = row ["description"].ToString ();
			}

			return master_title;
		}
	}
}
