/*
 * Holds named integer constants in the master_constants table, one value per text key. Set
 * rebuilds the table from dictionaries, GetAll returns every constant keyed by its name, and Get
 * looks one up by key. Keys pass through EscapeText both when written and when queried, so a key
 * containing quotes still matches its row.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterConstantsListModel : SingletonMonoBehaviour<MasterConstantsListModel>
	{
		public void Awake ()
		{
			// A second instance removes only this component and keeps its GameObject; the first
			// one survives scene loads.
			if (this != SingletonMonoBehaviour<MasterConstantsListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// With drop false an existing table and its rows are kept, because the create uses if
			// not exists.
			if (drop) {
				string drop_sql = "drop table if exists master_constants";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_constants(key text, value int, primary key(key))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_constants_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_constants_objects.Values) {
				Dictionary<string, object> constants_masetr_dict = (Dictionary<string, object>)obj;
				// Entries without key are skipped and a repeated key replaces the earlier row; the
				// key is quoted and escaped while value is pasted unquoted as its text.
				if (constants_masetr_dict.ContainsKey ("key")) {
					string insert_sql = "insert or replace into master_constants (key, value) values(\"" +
						EscapeText (constants_masetr_dict ["key"]) + "\", " +
						constants_masetr_dict ["value"] + ")";
					sqliteDb.ExecuteNonQuery (insert_sql);
				}
			}
		}

		private static string EscapeText (object value)
		{
			return System.Convert.ToString (value).Replace ("\"", "\"\"");
		}

		public struct MasterConstantsModel
		{
			public string key;
			public int value;
		}

		public Dictionary<string, MasterConstantsModel> GetAll ()
		{
			Dictionary<string, MasterConstantsModel> master_constants_list = new Dictionary<string, MasterConstantsModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_constants";
			DataTable table = sqliteDb.ExecuteQuery (sql);

			foreach (DataRow row in table.Rows) {
				MasterConstantsModel master_constants;
				master_constants = new MasterConstantsModel ();
				master_constants.key = row ["key"].ToString ();
				// int.Parse throws FormatException if a stored value is not integer text.
				master_constants.value = int.Parse (row ["value"].ToString ());
				master_constants_list.Add (master_constants.key, master_constants);
			}

			return master_constants_list;
		}

		public MasterConstantsModel Get (string key)
		{
			MasterConstantsModel master_constants;
			// An unknown key returns the default, key null and value 0, which differs from a
			// stored 0 only by the null key.
			master_constants = new MasterConstantsModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_constants where key = \"" + EscapeText (key) + "\"";
			DataTable table = sqliteDb.ExecuteQuery (sql);
			foreach (DataRow row in table.Rows) {
				master_constants.key = row ["key"].ToString ();
				master_constants.value = int.Parse (row ["value"].ToString ());
			}

			return master_constants;
		}
	}
}
