using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class MasterItemListModel : SingletonMonoBehaviour<MasterItemListModel>
	{
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterItemListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_item";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_item(item_id int, type int, value int, amount int, primary key(item_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void MultiSet (Dictionary<string, object> master_item_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			List<object[]> rows = new List<object[]> ();
			foreach (object obj in master_item_objects.Values) {
				Dictionary<string, object> master_item_dict = (Dictionary<string, object>)obj;
				// Entries without item_id are skipped; a repeated item_id keeps the last row written.
				if (master_item_dict.ContainsKey ("item_id")) {
					rows.Add (new object[] {
						ToInteger (master_item_dict ["item_id"]),
						ToInteger (master_item_dict ["type"]),
						ToInteger (master_item_dict ["value"]),
						ToInteger (master_item_dict ["amount"])
					});
				}
			}
			Database.MultiInsert (sqliteDb, "insert or replace into master_item (item_id, type, value, amount) ", "?, ?, ?, ?", rows);
		}

		private static long ToInteger (object value)
		{
			return Convert.ToInt64 (value, CultureInfo.InvariantCulture);
		}

		public struct MasterItemModel
		{
			public int type;
			public int value;
			public int amount;
		}

		/// <summary>
		/// An unknown id returns a model with type, value and amount 0.
		/// </summary>
		public MasterItemModel Get (int item_id)
		{
			MasterItemModel master_item;
			master_item = new MasterItemModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_item where item_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, item_id);
			foreach (DataRow row in table.Rows) {
				master_item.type = int.Parse (row ["type"].ToString ());
				master_item.value = int.Parse (row ["value"].ToString ());
				master_item.amount = int.Parse (row ["amount"].ToString ());
			}

			return master_item;
		}
	}
}
