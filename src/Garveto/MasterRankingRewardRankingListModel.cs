/*
 * Stores the rank-band rewards of ranking events in master_ranking_reward_ranking and returns all
 * the bands of one event. Set rebuilds the table from a payload and keeps item_ids as text.
 * GetByRankingId parses that text with Database.ParseIds and keys each band by its best rank.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterRankingRewardRankingListModel : SingletonMonoBehaviour<MasterRankingRewardRankingListModel>
	{
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterRankingRewardRankingListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_ranking_reward_ranking";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			// ranking_upper is the best rank of a band and ranking_under its worst, e.g. 1 and 3.
			string create_sql = "create table if not exists master_ranking_reward_ranking(ranking_id int, ranking_upper int, ranking_under int, item_ids text, primary key(ranking_id, ranking_upper))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_ranking_reward_ranking_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_ranking_reward_ranking_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				// Entries without ranking_id are skipped, and other missing keys throw
				// KeyNotFoundException. The key is ranking_id with ranking_upper only, so when two
				// bands of one event start at the same rank, only the last one written is kept.
				if (dict.ContainsKey ("ranking_id")) {
					string insert_sql = "insert or replace into master_ranking_reward_ranking (ranking_id, ranking_upper, ranking_under, item_ids) values(?, ?, ?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						int.Parse (dict ["ranking_id"].ToString ()),
						int.Parse (dict ["ranking_upper"].ToString ()),
						int.Parse (dict ["ranking_under"].ToString ()),
						System.Convert.ToString (dict ["item_ids"]));
				}
			}
		}

		public struct MasterRankingRewardRankingModel
		{
			public int rankingUpper;
			public int rankingUnder;
			/// <summary>
			/// Holds the parsed item_ids text; it is null in a default model.
			/// </summary>
			public List<int> itemIds;
		}

		/// <summary>
		/// Keyed by rankingUpper, best band first (the order of the reward list).
		/// </summary>
		public Dictionary<int, MasterRankingRewardRankingModel> GetByRankingId (int ranking_id)
		{
			Dictionary<int, MasterRankingRewardRankingModel> master_ranking_reward_ranking_list = new Dictionary<int, MasterRankingRewardRankingModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_ranking_reward_ranking where ranking_id = ? order by ranking_upper asc";
			DataTable table = sqliteDb.ExecuteQuery (sql, ranking_id);

			foreach (DataRow row in table.Rows) {
				MasterRankingRewardRankingModel master_ranking_reward_ranking;
				master_ranking_reward_ranking = new MasterRankingRewardRankingModel ();
				master_ranking_reward_ranking.rankingUpper = int.Parse (row ["ranking_upper"].ToString ());
				master_ranking_reward_ranking.rankingUnder = int.Parse (row ["ranking_under"].ToString ());
				master_ranking_reward_ranking.itemIds = Database.ParseIds (row ["item_ids"].ToString ());
				// The dictionary is keyed by each band's start rank. A rank of 2 in a band of 1 to
				// 3 is therefore found only by checking each band's upper and under, not by a
				// direct lookup.
				master_ranking_reward_ranking_list.Add (master_ranking_reward_ranking.rankingUpper, master_ranking_reward_ranking);
			}
			return master_ranking_reward_ranking_list;
		}
	}
}
