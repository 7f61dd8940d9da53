using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class MasterLoginBonusListModel : SingletonMonoBehaviour<MasterLoginBonusListModel>
	{
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterLoginBonusListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		/// <summary>
		/// login_bonus_id is not in the model; it is the key of GetAll and gives the order of the
		/// days.
		/// </summary>
		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_login_bonus";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_login_bonus(login_bonus_id int, type int, value int, amount int, primary key(login_bonus_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_login_bonus_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_login_bonus_objects.Values) {
				Dictionary<string, object> master_login_bonus_dict = (Dictionary<string, object>)obj;
				if (master_login_bonus_dict.ContainsKey ("login_bonus_id")) {
					string insert_sql = "insert or replace into master_login_bonus (login_bonus_id, type, value, amount) values(?, ?, ?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						ToInteger (master_login_bonus_dict ["login_bonus_id"]),
						ToInteger (master_login_bonus_dict ["type"]),
						ToInteger (master_login_bonus_dict ["value"]),
						ToInteger (master_login_bonus_dict ["amount"]));
				}
			}
		}

		private static long ToInteger (object value)
		{
			return Convert.ToInt64 (value, CultureInfo.InvariantCulture);
		}

		public struct MasterLoginBonusModel
		{
			public int type;
			public int value;
			public int amount;
		}

		/// <summary>
		/// Keyed by login_bonus_id, in ascending id order: StateLoginBonus takes the nth row as the
		/// reward of day n.
		/// </summary>
		public Dictionary<int, MasterLoginBonusModel> GetAll ()
		{
			Dictionary<int, MasterLoginBonusModel> master_login_bonus_list = new Dictionary<int, MasterLoginBonusModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_login_bonus order by login_bonus_id asc";
			DataTable table = sqliteDb.ExecuteQuery (sql);

			foreach (DataRow row in table.Rows) {
				MasterLoginBonusModel master_login_bonus = new MasterLoginBonusModel ();
				master_login_bonus.type = int.Parse (row ["type"].ToString ());
				master_login_bonus.value = int.Parse (row ["value"].ToString ());
				master_login_bonus.amount = int.Parse (row ["amount"].ToString ());
				master_login_bonus_list.Add (int.Parse (row ["login_bonus_id"].ToString ()), master_login_bonus);
			}

			return master_login_bonus_list;
		}
	}
}
