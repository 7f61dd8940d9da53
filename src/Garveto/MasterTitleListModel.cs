using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterTitleListModel : SingletonMonoBehaviour<MasterTitleListModel>
	{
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
			string create_sql = "create table if not exists master_title(title_id int, name text, description text, primary key(title_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void MultiSet (Dictionary<string, object> master_title_objects)
		{
			CreateTable ();

			List<object[]> rows = new List<object[]> ();
			foreach (object obj in master_title_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				if (dict.ContainsKey ("title_id")) {
					rows.Add (new object[] {
						int.Parse (dict ["title_id"].ToString ()),
						System.Convert.ToString (dict ["name"]),
						System.Convert.ToString (dict ["description"])
					});
				}
			}
			MultiInsert ("insert or replace into master_title (title_id, name, description) ", "?, ?, ?", rows);
		}

		/// <summary>
		/// Writes 100 rows a statement ("insert ... select ?, ? union all select ?, ?"), which keeps
		/// each statement under SQLite's old limit of 999 values; a repeated key keeps the last row.
		/// </summary>
		private static void MultiInsert (string insert_sql, string row_sql, List<object[]> rows)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			for (int start = 0; start < rows.Count; start += 100) {
				string sql = insert_sql;
				List<object> args = new List<object> ();
				for (int i = start; i < rows.Count && i < start + 100; i++) {
					sql += (i == start ? "select " : " union all select ") + row_sql;
					args.AddRange (rows [i]);
				}
				sqliteDb.ExecuteNonQuery (sql, args.ToArray ());
			}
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
			foreach (DataRow row in table.Rows) {
				master_title.name = row ["name"].ToString ();
				master_title.description = row ["description"].ToString ();
			}

			return master_title;
		}
	}
}
