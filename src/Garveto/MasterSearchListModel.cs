/*
 * Keeps the search master data in a SQLite table and turns its rows into MasterSearchModel values.
 * Set rebuilds the table from a decoded server dictionary. GetInSchedule reads every row and keeps
 * those whose time window holds the current time. SetStock loads one search into a field that
 * GetStock later returns, so SetStock must run first. Every method opens the database file under
 * Application.persistentDataPath anew, and ToModel is the single row reader for both queries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterSearchListModel : SingletonMonoBehaviour<MasterSearchListModel>
	{
		/// <summary>
		/// The search shown on the search screen; searchId 0 until SetStock is called.
		/// </summary>
		private MasterSearchModel stockMasterSearchModel;

		/// <summary>
		/// Only the instance SingletonMonoBehaviour reports is kept, and any other copy removes
		/// this component. The kept one survives scene loads, so the stocked search is still there
		/// on the next screen.
		/// </summary>
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterSearchListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		/// <summary>
		/// The two id lists are stored as comma separated text, as item ids are elsewhere.
		/// </summary>
		public void CreateTable (bool drop = true)
		{
			// drop defaults to true, so a plain call empties the table; with false, an existing
			// table and its rows stay, since the create uses if not exists.
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_search";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_search(" +
				"search_id int, " +
				"banner_id int, " +
				"description text, " +
				"cost_type int, " +
				"cost_amount int, " +
				"draw_limit_count int, " +
				"open_at int, " +
				"close_at int, " +
				"upper_lottery_count int, " +
				"upper_special_count int, " +
				"upper_balloon text, " +
				"under_lottery_count int, " +
				"under_special_count int, " +
				"under_balloon text, " +
				"recommend_character_ids text, " +
				"recommend_skill_ids text, " +
				"primary key(search_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_search_objects)
		{
			// Rebuilding first means searches missing from the new data disappear instead of
			// lingering from an earlier Set.
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_search_objects.Values) {
				// Each value must itself be a string-keyed dictionary, or the cast throws
				// InvalidCastException.
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				// Entries without search_id are skipped; a missing other key throws
				// KeyNotFoundException and non-numeric text in a number field throws
				// FormatException. Two entries with the same search_id leave the later one,
				// through insert or replace on the primary key.
				if (dict.ContainsKey ("search_id")) {
					string insert_sql = "insert or replace into master_search (" +
						"search_id, " +
						"banner_id, " +
						"description, " +
						"cost_type, " +
						"cost_amount, " +
						"draw_limit_count, " +
						"open_at, " +
						"close_at, " +
						"upper_lottery_count, " +
						"upper_special_count, " +
						"upper_balloon, " +
						"under_lottery_count, " +
						"under_special_count, " +
						"under_balloon, " +
						"recommend_character_ids, " +
						"recommend_skill_ids" +
						") values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
					// Parameters follow the column list order; open_at and close_at are parsed as
					// long, and text fields go through Convert.ToString, which turns a null value
					// into an empty string.
					sqliteDb.ExecuteNonQuery (insert_sql,
						int.Parse (dict ["search_id"].ToString ()),
						int.Parse (dict ["banner_id"].ToString ()),
						System.Convert.ToString (dict ["description"]),
						int.Parse (dict ["cost_type"].ToString ()),
						int.Parse (dict ["cost_amount"].ToString ()),
						int.Parse (dict ["draw_limit_count"].ToString ()),
						long.Parse (dict ["open_at"].ToString ()),
						long.Parse (dict ["close_at"].ToString ()),
						int.Parse (dict ["upper_lottery_count"].ToString ()),
						int.Parse (dict ["upper_special_count"].ToString ()),
						System.Convert.ToString (dict ["upper_balloon"]),
						int.Parse (dict ["under_lottery_count"].ToString ()),
						int.Parse (dict ["under_special_count"].ToString ()),
						System.Convert.ToString (dict ["under_balloon"]),
						System.Convert.ToString (dict ["recommend_character_ids"]),
						System.Convert.ToString (dict ["recommend_skill_ids"]));
				}
			}
		}

		/// <summary>
		/// One search row as read back, with the two id lists already split into integers by
		/// Database.ParseIds.
		/// </summary>
		public struct MasterSearchModel
		{
			public int searchId;
			public int bannerId;
			public string description;
			public int costType;
			public int costAmount;
			public int drawLimitCount;
			public long openAt;
			public long closeAt;
			public int upperLotteryCount;
			public int upperSpecialCount;
			public string upperBalloon;
			public int underLotteryCount;
			public int underSpecialCount;
			public string underBalloon;
			public List<int> recommendCharacterIds;
			public List<int> recommendSkillIds;
		}

		/// <summary>
		/// Searches open now, in search_id order. The test is the one StateSearch makes before a
		/// draw: an openAt or closeAt of 0 leaves that side of the window open.
		/// </summary>
		public List<MasterSearchModel> GetInSchedule ()
		{
			List<MasterSearchModel> master_search_list = new List<MasterSearchModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_search order by search_id asc";
			DataTable table = sqliteDb.ExecuteQuery (sql);

			// A single clock reading for all rows, so every row is judged against the same moment.
			long now = TimeUtil.GetUnixTimeNow ();
			foreach (DataRow row in table.Rows) {
				MasterSearchModel master_search = ToModel (row);
				// For openAt 100 and closeAt 200: now 99 is skipped here, now 100 and now 200 are
				// both kept because the bounds count as open, and now 201 is skipped by the next
				// test.
				if (master_search.openAt != 0 && now < master_search.openAt) {
					continue;
				}
				if (master_search.closeAt != 0 && master_search.closeAt < now) {
					continue;
				}
				master_search_list.Add (master_search);
			}
			return master_search_list;
		}

		/// <summary>
		/// An unknown id stocks a model with searchId 0 and null lists.
		/// </summary>
		public void SetStock (int search_id)
		{
			// Reset first: without it, an id with no row would leave the previous search in place.
			stockMasterSearchModel = new MasterSearchModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_search where search_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, search_id);
			// search_id is the primary key, so at most one row comes back.
			foreach (DataRow row in table.Rows) {
				stockMasterSearchModel = ToModel (row);
			}
		}

		public MasterSearchModel GetStock ()
		{
			return stockMasterSearchModel;
		}

		/// <summary>
		/// Reads columns by name, so it works with select * whatever the column order; numbers are
		/// parsed from each column's string form.
		/// </summary>
		private MasterSearchModel ToModel (DataRow row)
		{
			MasterSearchModel master_search = new MasterSearchModel ();
			master_search.searchId = int.Parse (row ["search_id"].ToString ());
			master_search.bannerId = int.Parse (row ["banner_id"].ToString ());
			master_search.description = row ["description"].ToString ();
			master_search.costType = int.Parse (row ["cost_type"].ToString ());
			master_search.costAmount = int.Parse (row ["cost_amount"].ToString ());
			master_search.drawLimitCount = int.Parse (row ["draw_limit_count"].ToString ());
			master_search.openAt = long.Parse (row ["open_at"].ToString ());
			master_search.closeAt = long.Parse (row ["close_at"].ToString ());
			master_search.upperLotteryCount = int.Parse (row ["upper_lottery_count"].ToString ());
			master_search.upperSpecialCount = int.Parse (row ["upper_special_count"].ToString ());
			master_search.upperBalloon = row ["upper_balloon"].ToString ();
			master_search.underLotteryCount = int.Parse (row ["under_lottery_count"].ToString ());
			master_search.underSpecialCount = int.Parse (row ["under_special_count"].ToString ());
			master_search.underBalloon = row ["under_balloon"].ToString ();
			master_search.recommendCharacterIds = Database.ParseIds (row ["recommend_character_ids"].ToString ());
			master_search.recommendSkillIds = Database.ParseIds (row ["recommend_skill_ids"].ToString ());
			return master_search;
		}
	}
}
