/*
 * Stores area master data in the master_area table of the SQLite file under the persistent data
 * path and reads it back. Set rebuilds the table from dictionaries of values, and Get and GetAll
 * map rows into MasterAreaModel values. Each method opens its own SqliteDatabase, so no connection
 * is shared between calls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterAreaListModel : SingletonMonoBehaviour<MasterAreaListModel>
	{

		public void Awake ()
		{
			// A second instance removes only this component and keeps its GameObject; the first
			// one survives scene loads.
			if (this != SingletonMonoBehaviour<MasterAreaListModel>.Instance) {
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
				string drop_sql = "drop table if exists master_area";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_area(area_id int, name text, primary key(area_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_area_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// Only the dictionary's values are read; entries without area_id are skipped, and a
			// repeated area_id replaces the earlier row.
			foreach (object obj in master_area_objects.Values) {
				Dictionary<string, object> master_area_dict = (Dictionary<string, object>)obj;
				if (master_area_dict.ContainsKey ("area_id")) {
					string insert_sql = "insert or replace into master_area (area_id, name) values(" +
						master_area_dict ["area_id"] + ", \"" +
						EscapeText (master_area_dict ["name"]) + "\")";
					sqliteDb.ExecuteNonQuery (insert_sql);
				}
			}
		}

		private static string EscapeText (object value)
		{
			// Doubles each double quote so the value stays inside the quoted literal: a"b becomes
			// a""b.
			return System.Convert.ToString (value).Replace ("\"", "\"\"");
		}

		public struct MasterAreaModel
		{
			public int areaId;
			public string name;
		}

		public Dictionary<int, MasterAreaModel> GetAll ()
		{
			Dictionary<int, MasterAreaModel> master_area_list = new Dictionary<int, MasterAreaModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_area";
			DataTable table = sqliteDb.ExecuteQuery (sql);

			foreach (DataRow row in table.Rows) {
				MasterAreaModel master_area;
				master_area = new MasterAreaModel ();
				master_area.areaId = int.Parse (row ["area_id"].ToString ());
				master_area.name = row ["name"].ToString ();
				master_area_list.Add (master_area.areaId, master_area);
			}

			return master_area_list;
		}

		public MasterAreaModel Get (int area_id)
		{
			// With no matching row the default is returned: areaId 0 and name null.
			MasterAreaModel master_area;
			master_area = new MasterAreaModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_area where area_id = " + area_id.ToString ();
			DataTable table = sqliteDb.ExecuteQuery (sql);
			foreach (DataRow row in table.Rows) {
				master_area.areaId = int.Parse (row ["area_id"].ToString ());
				master_area.name = row ["name"].ToString ();
			}

			return master_area;
		}
	}
}
