using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class MasterMissionListModel : SingletonMonoBehaviour<MasterMissionListModel>
	{
		/// <summary>
		/// The mission just achieved, set by the screens from the server's mission_achievement; this
		/// class never reads it.
		/// </summary>
		public MasterMissionModel stockMasterMissionModel;

		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterMissionListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_mission";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_mission(mission_id int, mission_type int, mission_value int, item_id int, primary key(mission_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_mission_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_mission_objects.Values) {
				Dictionary<string, object> master_mission_dict = (Dictionary<string, object>)obj;
				if (master_mission_dict.ContainsKey ("mission_id")) {
					string insert_sql = "insert or replace into master_mission (mission_id, mission_type, mission_value, item_id) values(?, ?, ?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						ToInteger (master_mission_dict ["mission_id"]),
						ToInteger (master_mission_dict ["mission_type"]),
						ToInteger (master_mission_dict ["mission_value"]),
						ToInteger (master_mission_dict ["item_id"]));
				}
			}
		}

		private static long ToInteger (object value)
		{
			return Convert.ToInt64 (value, CultureInfo.InvariantCulture);
		}

		public struct MasterMissionModel
		{
			public int missionId;
			public int missionType;
			public int missionValue;
			public int itemId;
		}

		/// <summary>
		/// An unknown id returns a model with missionId 0, which the screens read as "no mission".
		/// </summary>
		public MasterMissionModel Get (int mission_id)
		{
			MasterMissionModel master_mission = new MasterMissionModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_mission where mission_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, mission_id);
			foreach (DataRow row in table.Rows) {
				master_mission = ToModel (row);
			}

			return master_mission;
		}

		/// <summary>
		/// In table order, keyed by mission id.
		/// </summary>
		public Dictionary<int, MasterMissionModel> GetAll ()
		{
			Dictionary<int, MasterMissionModel> master_mission_list = new Dictionary<int, MasterMissionModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_mission";
			DataTable table = sqliteDb.ExecuteQuery (sql);
			foreach (DataRow row in table.Rows) {
				MasterMissionModel master_mission = ToModel (row);
				master_mission_list.Add (master_mission.missionId, master_mission);
			}

			return master_mission_list;
		}

		/// <summary>
		/// The order of the mission list dialog: by type, then by target value from the smallest,
		/// then by id.
		/// </summary>
		public List<MasterMissionModel> GetSortMasterMissionListModel ()
		{
			List<MasterMissionModel> master_mission_list = new List<MasterMissionModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_mission order by mission_type asc, mission_value asc, mission_id asc";
			DataTable table = sqliteDb.ExecuteQuery (sql);
			foreach (DataRow row in table.Rows) {
				master_mission_list.Add (ToModel (row));
			}

			return master_mission_list;
		}

		private static MasterMissionModel ToModel (DataRow row)
		{
			MasterMissionModel master_mission = new MasterMissionModel ();
			master_mission.missionId = int.Parse (row ["mission_id"].ToString ());
			master_mission.missionType = int.Parse (row ["mission_type"].ToString ());
			master_mission.missionValue = int.Parse (row ["mission_value"].ToString ());
			master_mission.itemId = int.Parse (row ["item_id"].ToString ());
			return master_mission;
		}
	}
}
