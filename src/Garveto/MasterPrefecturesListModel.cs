/*
 * Stores prefecture names in the master_prefectures table and looks one name up by id. Set drops
 * and rebuilds the table before inserting, so only the latest payload is kept, and Get reads a
 * single row back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class MasterPrefecturesListModel : SingletonMonoBehaviour<MasterPrefecturesListModel>
	{
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterPrefecturesListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		/// <summary>
		/// With drop false the existing rows are kept and the table is only created when missing.
		/// </summary>
		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_prefectures";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_prefectures(prefectures_id int, name text, primary key(prefectures_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_prefectures_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_prefectures_objects.Values) {
				Dictionary<string, object> master_prefectures_dict = (Dictionary<string, object>)obj;
				// Entries without prefectures_id are skipped; a missing name key throws
				// KeyNotFoundException, while a null name is stored as an empty string by
				// Convert.ToString.
				if (master_prefectures_dict.ContainsKey ("prefectures_id")) {
					string insert_sql = "insert or replace into master_prefectures (prefectures_id, name) values(?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						Convert.ToInt64 (master_prefectures_dict ["prefectures_id"], CultureInfo.InvariantCulture),
						Convert.ToString (master_prefectures_dict ["name"]));
				}
			}
		}

		public struct MasterPrefecturesModel
		{
			public string name;
		}

		/// <summary>
		/// An unknown id returns a model with a null name.
		/// </summary>
		public MasterPrefecturesModel Get (int prefectures_id)
		{
			MasterPrefecturesModel master_prefectures = new MasterPrefecturesModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_prefectures where prefectures_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, prefectures_id);
			// prefectures_id is the primary key, so this loop runs at most once; the model carries
			// only the name, not the id.
			foreach (DataRow row in table.Rows) {
				master_prefectures.name = row ["name"].ToString ();
			}

			return master_prefectures;
		}
	}
}
