/*
 * Caches ranking events in the master_ranking table and finds the one running now. Set rebuilds
 * the table from a payload of events. GetInSchedule compares the current Unix time from TimeUtil
 * against each row's open_at and close_at. The singleton also carries two fields that the screens
 * write and read, IsRankingMap and the stocked event model; GetInSchedule returns its result and
 * does not assign the stocked model itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class MasterRankingListModel : SingletonMonoBehaviour<MasterRankingListModel>
	{
		/// <summary>
		/// Set by the screens while the player is on the ranking event's map.
		/// </summary>
		public bool IsRankingMap;

		/// <summary>
		/// The event found by GetInSchedule on the home bar; rankingId 0 when none was in schedule.
		/// </summary>
		public MasterRankingModel stockMasterRankingModel;

		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterRankingListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_ranking";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_ranking(ranking_id int, area_id int, prefectures_id int, banner_id int, point_image_id int, description text, open_at int, close_at int, primary key(ranking_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_ranking_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_ranking_objects.Values) {
				Dictionary<string, object> master_ranking_dict = (Dictionary<string, object>)obj;
				// Entries lacking ranking_id are skipped, and any other missing key throws
				// KeyNotFoundException. A repeated ranking_id keeps the last entry written.
				if (master_ranking_dict.ContainsKey ("ranking_id")) {
					string insert_sql = "insert or replace into master_ranking (ranking_id, area_id, prefectures_id, banner_id, point_image_id, description, open_at, close_at) values(?, ?, ?, ?, ?, ?, ?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						ToInteger (master_ranking_dict ["ranking_id"]),
						ToInteger (master_ranking_dict ["area_id"]),
						ToInteger (master_ranking_dict ["prefectures_id"]),
						ToInteger (master_ranking_dict ["banner_id"]),
						ToInteger (master_ranking_dict ["point_image_id"]),
						Convert.ToString (master_ranking_dict ["description"]),
						ToInteger (master_ranking_dict ["open_at"]),
						ToInteger (master_ranking_dict ["close_at"]));
				}
			}
		}

		/// <summary>
		/// Invariant-culture conversion: null gives 0, and a fractional number is rounded to the
		/// nearest integer.
		/// </summary>
		private static long ToInteger (object value)
		{
			return Convert.ToInt64 (value, CultureInfo.InvariantCulture);
		}

		public struct MasterRankingModel
		{
			public int rankingId;
			public int areaId;
			public int prefecturesId;
			public int bannerId;
			public int pointImageId;
			public string description;
			public long openAt;
			public long closeAt;
		}

		/// <summary>
		/// Returns the first event, in table order, whose window contains now, bounds included;
		/// with none, a default model whose rankingId is 0.
		/// </summary>
		public MasterRankingModel GetInSchedule ()
		{
			MasterRankingModel master_ranking = new MasterRankingModel ();

			long now = TimeUtil.GetUnixTimeNow ();
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// Both bounds are inclusive: an event with open_at 100 and close_at 200 matches at now
			// 100 and at now 200, but not at 201.
			string sql = "select * from master_ranking where open_at <= ? and ? <= close_at";
			DataTable table = sqliteDb.ExecuteQuery (sql, now, now);
			foreach (DataRow row in table.Rows) {
				master_ranking.rankingId = int.Parse (row ["ranking_id"].ToString ());
				master_ranking.areaId = int.Parse (row ["area_id"].ToString ());
				master_ranking.prefecturesId = int.Parse (row ["prefectures_id"].ToString ());
				master_ranking.bannerId = int.Parse (row ["banner_id"].ToString ());
				master_ranking.pointImageId = int.Parse (row ["point_image_id"].ToString ());
				master_ranking.description = row ["description"].ToString ();
				master_ranking.openAt = long.Parse (row ["open_at"].ToString ());
				master_ranking.closeAt = long.Parse (row ["close_at"].ToString ());
				// Stopping after the first row keeps a single event when several windows overlap.
				break;
			}

			return master_ranking;
		}
	}
}
