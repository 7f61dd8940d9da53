using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class MasterLocationListModel : SingletonMonoBehaviour<MasterLocationListModel>
	{
		private MasterLocationModel stockMasterLocationModel;

		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterLocationListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_location";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_location(location_id int, name text, latitude real, longitude real, quest_id int, area_id int, prefectures_id int, primary key(location_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		/// <summary>
		/// Replaces the whole table; map_start's reply also comes through here with the locations
		/// around the player.
		/// </summary>
		public void Set (Dictionary<string, object> master_location_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_location_objects.Values) {
				Dictionary<string, object> master_location_dict = (Dictionary<string, object>)obj;
				if (master_location_dict.ContainsKey ("location_id")) {
					string insert_sql = "insert or replace into master_location (location_id, name, latitude, longitude, quest_id, area_id, prefectures_id) values(?, ?, ?, ?, ?, ?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						ToInteger (master_location_dict ["location_id"]),
						Convert.ToString (master_location_dict ["name"]),
						Convert.ToDouble (master_location_dict ["latitude"], CultureInfo.InvariantCulture),
						Convert.ToDouble (master_location_dict ["longitude"], CultureInfo.InvariantCulture),
						ToInteger (master_location_dict ["quest_id"]),
						ToInteger (master_location_dict ["area_id"]),
						ToInteger (master_location_dict ["prefectures_id"]));
				}
			}
		}

		private static long ToInteger (object value)
		{
			return Convert.ToInt64 (value, CultureInfo.InvariantCulture);
		}

		public struct MasterLocationModel
		{
			public int locationId;
			public string name;
			public float latitude;
			public float longitude;
			public int questId;
			public int areaId;
			public int prefecturesId;
		}

		/// <summary>
		/// Where and when the subspecies last appeared; LocalData keeps it in PlayerPrefs.
		/// </summary>
		public struct SubspeciesOccurrenceModel
		{
			public int locationId;
			public long time;
		}

		/// <summary>
		/// An unknown id returns a model with locationId 0 and a null name.
		/// </summary>
		public MasterLocationModel Get (int location_id)
		{
			MasterLocationModel master_location = new MasterLocationModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_location where location_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, location_id);
			foreach (DataRow row in table.Rows) {
				master_location = ToModel (row);
			}

			return master_location;
		}

		/// <summary>
		/// The locations to put on the map, in table order. Location 0 is left out: callers use it
		/// for the tutorial and for travel, never as a place on the map (StateMap places the
		/// tutorial character itself, StateComboChallenge falls back to 0 when the map is empty).
		/// </summary>
		public Dictionary<int, MasterLocationModel> GetMapAll ()
		{
			Dictionary<int, MasterLocationModel> master_location_list = new Dictionary<int, MasterLocationModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_location where location_id != ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, 0);
			foreach (DataRow row in table.Rows) {
				MasterLocationModel master_location = ToModel (row);
				master_location_list.Add (master_location.locationId, master_location);
			}

			return master_location_list;
		}

		/// <summary>
		/// Returns the row kept by the last SetStock, or a default model before any.
		/// </summary>
		public MasterLocationModel GetStock ()
		{
			return stockMasterLocationModel;
		}

		/// <summary>
		/// Keeps a copy of the row as it is now, so a later Set (map_start) does not change it; an
		/// unknown id keeps a default model, whose locationId is 0.
		/// </summary>
		public void SetStock (int location_id)
		{
			stockMasterLocationModel = Get (location_id);
		}

		private static MasterLocationModel ToModel (DataRow row)
		{
			MasterLocationModel master_location = new MasterLocationModel ();
			master_location.locationId = int.Parse (row ["location_id"].ToString ());
			master_location.name = row ["name"].ToString ();
			master_location.latitude = float.Parse (row ["latitude"].ToString ());
			master_location.longitude = float.Parse (row ["longitude"].ToString ());
			master_location.questId = int.Parse (row ["quest_id"].ToString ());
			master_location.areaId = int.Parse (row ["area_id"].ToString ());
			master_location.prefecturesId = int.Parse (row ["prefectures_id"].ToString ());
			return master_location;
		}
	}
}
