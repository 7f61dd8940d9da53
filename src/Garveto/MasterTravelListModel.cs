using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterTravelListModel : SingletonMonoBehaviour<MasterTravelListModel>
	{
		/// <summary>
		/// Clear time in seconds of the last travel quest, shown on the result screen.
		/// </summary>
		public int ClearTime;

		/// <summary>
		/// Set from the quest_travel_save reply (first_travel_clear, record_update).
		/// </summary>
		public bool RecordUpdate;
		public bool TravelFirstClear;

		/// <summary>
		/// The travel being played; travelId 0 means a normal quest.
		/// </summary>
		public MasterTravelModel stockMasterTravelModel;

		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterTravelListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_travel";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_travel(travel_id int, location_name text, latitude real, longitude real, open_at int, close_at int, quest_ids text, primary key(travel_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void MultiSet (Dictionary<string, object> master_travel_objects)
		{
			CreateTable ();

			List<object[]> rows = new List<object[]> ();
			foreach (object obj in master_travel_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				if (dict.ContainsKey ("travel_id")) {
					rows.Add (new object[] {
						int.Parse (dict ["travel_id"].ToString ()),
						System.Convert.ToString (dict ["location_name"]),
						double.Parse (dict ["latitude"].ToString ()),
						double.Parse (dict ["longitude"].ToString ()),
						long.Parse (dict ["open_at"].ToString ()),
						long.Parse (dict ["close_at"].ToString ()),
						dict.ContainsKey ("quest_ids") ? System.Convert.ToString (dict ["quest_ids"]) : string.Empty
					});
				}
			}
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			Database.MultiInsert (sqliteDb, "insert or replace into master_travel (travel_id, location_name, latitude, longitude, open_at, close_at, quest_ids) ", "?, ?, ?, ?, ?, ?, ?", rows);
		}

		public struct MasterTravelModel
		{
			public int travelId;
			public string locationName;
			public float latitude;
			public float longitude;
			public long openAt;
			public long closeAt;
			/// <summary>
			/// The travel's quests, in the order TravelParent shows them (master_travel quest_ids,
			/// e.g. "10,12"; a travel without it has none).
			/// </summary>
			public List<int> questIds;
		}

		/// <summary>
		/// Travels whose window contains now, bounds included, keyed by travelId in travel_id order;
		/// the home bar shows the first three.
		/// </summary>
		public Dictionary<int, MasterTravelModel> GetInSchedule ()
		{
			Dictionary<int, MasterTravelModel> master_travel_list = new Dictionary<int, MasterTravelModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_travel order by travel_id asc";
			DataTable table = sqliteDb.ExecuteQuery (sql);

			long now = TimeUtil.GetUnixTimeNow ();
			foreach (DataRow row in table.Rows) {
				MasterTravelModel master_travel;
				master_travel = new MasterTravelModel ();
				master_travel.travelId = int.Parse (row ["travel_id"].ToString ());
				master_travel.locationName = row ["location_name"].ToString ();
				master_travel.latitude = float.Parse (row ["latitude"].ToString ());
				master_travel.longitude = float.Parse (row ["longitude"].ToString ());
				master_travel.openAt = long.Parse (row ["open_at"].ToString ());
				master_travel.closeAt = long.Parse (row ["close_at"].ToString ());
				master_travel.questIds = Database.ParseIds (row ["quest_ids"].ToString ());
				if (master_travel.openAt <= now && now <= master_travel.closeAt) {
					master_travel_list.Add (master_travel.travelId, master_travel);
				}
			}
			return master_travel_list;
		}
	}
}
