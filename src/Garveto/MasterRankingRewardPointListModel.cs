/*
 * Stores the point-threshold rewards of ranking events in master_ranking_reward_point and reads
 * them back per event. Set rebuilds the table from a payload and keeps item_ids as the text
 * received. Both reads turn that text into id lists with Database.ParseIds. GetByRankingId returns
 * every threshold of one event, and GetNext returns the first threshold above the player's points.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterRankingRewardPointListModel : SingletonMonoBehaviour<MasterRankingRewardPointListModel>
	{
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterRankingRewardPointListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_ranking_reward_point";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			// One reward row per ranking and point threshold.
			string create_sql = "create table if not exists master_ranking_reward_point(ranking_id int, point int, item_ids text, primary key(ranking_id, point))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_ranking_reward_point_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_ranking_reward_point_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				// Entries without ranking_id are skipped. A missing point or item_ids key throws
				// KeyNotFoundException, and text that is not an integer makes int.Parse throw. A
				// repeated pair of ranking_id and point keeps the last entry written.
				if (dict.ContainsKey ("ranking_id")) {
					string insert_sql = "insert or replace into master_ranking_reward_point (ranking_id, point, item_ids) values(?, ?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						int.Parse (dict ["ranking_id"].ToString ()),
						int.Parse (dict ["point"].ToString ()),
						System.Convert.ToString (dict ["item_ids"]));
				}
			}
		}

		public struct MasterRankingRewardPointModel
		{
			public int point;
			/// <summary>
			/// Filled from the stored item_ids text by Database.ParseIds; it is null in a default
			/// model, such as the one GetNext returns when no threshold is left.
			/// </summary>
			public List<int> itemIds;
		}

		/// <summary>
		/// Keyed by point, in ascending point order (the order of the reward list); the quest result
		/// looks rewards up by the point thresholds the server reports.
		/// </summary>
		public Dictionary<int, MasterRankingRewardPointModel> GetByRankingId (int ranking_id)
		{
			Dictionary<int, MasterRankingRewardPointModel> master_ranking_reward_point_list = new Dictionary<int, MasterRankingRewardPointModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_ranking_reward_point where ranking_id = ? order by point asc";
			DataTable table = sqliteDb.ExecuteQuery (sql, ranking_id);

			foreach (DataRow row in table.Rows) {
				MasterRankingRewardPointModel master_ranking_reward_point;
				master_ranking_reward_point = new MasterRankingRewardPointModel ();
				master_ranking_reward_point.point = int.Parse (row ["point"].ToString ());
				master_ranking_reward_point.itemIds = Database.ParseIds (row ["item_ids"].ToString ());
				// The table key of ranking_id and point makes each point unique within one event,
				// so Add never meets a repeated key here.
				master_ranking_reward_point_list.Add (master_ranking_reward_point.point, master_ranking_reward_point);
			}
			return master_ranking_reward_point_list;
		}

		/// <summary>
		/// Returns the smallest threshold strictly above the given points; with none left the model
		/// has point 0, which the ranking screen shows as complete.
		/// </summary>
		public MasterRankingRewardPointModel GetNext (int ranking_id, int point)
		{
			MasterRankingRewardPointModel master_ranking_reward_point;
			master_ranking_reward_point = new MasterRankingRewardPointModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// With thresholds 100, 300 and 500, a point of 300 gives 500, because a threshold
			// reached exactly is not returned; a point of 500 gives the default model.
			string sql = "select * from master_ranking_reward_point where ranking_id = ? and ? < point order by point asc limit 1";
			DataTable table = sqliteDb.ExecuteQuery (sql, ranking_id, point);
			// limit 1 leaves at most one row, so this loop runs once or not at all.
			foreach (DataRow row in table.Rows) {
				master_ranking_reward_point.point = int.Parse (row ["point"].ToString ());
				master_ranking_reward_point.itemIds = Database.ParseIds (row ["item_ids"].ToString ());
			}
			return master_ranking_reward_point;
		}
	}
}
