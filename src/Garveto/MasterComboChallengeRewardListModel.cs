/*
 * Stores combo challenge reward tiers, each a distance with a comma-separated list of item ids,
 * under the composite key (combo_challenge_id, distance). Set rebuilds the table,
 * GetByComboChallengeId loads every tier of one challenge keyed by distance, and GetNext finds the
 * first tier above a given distance. Both readers turn item_ids into a list through parseItemIds.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterComboChallengeRewardListModel : SingletonMonoBehaviour<MasterComboChallengeRewardListModel>
	{
		public void Awake ()
		{
			// A second instance removes only this component and keeps its GameObject; the first
			// one survives scene loads.
			if (this != SingletonMonoBehaviour<MasterComboChallengeRewardListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_combo_challenge_reward";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			// The composite primary key allows many distances per challenge but only one row per
			// pair.
			string create_sql = "create table if not exists master_combo_challenge_reward(combo_challenge_id int, distance int, item_ids text, primary key(combo_challenge_id, distance))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_combo_challenge_reward_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_combo_challenge_reward_objects.Values) {
				Dictionary<string, object> combo_masetr_dict = (Dictionary<string, object>)obj;
				// Entries without combo_challenge_id are skipped, distance must be present or the
				// indexer throws, and a repeated (id, distance) pair replaces the earlier row.
				if (combo_masetr_dict.ContainsKey ("combo_challenge_id")) {
					string insert_sql = "insert or replace into master_combo_challenge_reward (combo_challenge_id, distance, item_ids) values(" +
						combo_masetr_dict ["combo_challenge_id"] + ", " +
						combo_masetr_dict ["distance"] + ", \"" +
						EscapeText (combo_masetr_dict ["item_ids"]) + "\")";
					sqliteDb.ExecuteNonQuery (insert_sql);
				}
			}
		}

		private static string EscapeText (object value)
		{
			return System.Convert.ToString (value).Replace ("\"", "\"\"");
		}

		public struct MasterComboChallengeRewardModel
		{
			public int comboChallengeId;
			public long distance;
			public List<int> itemIds;
		}

		//100から順番にとっていきたいので、降順で呼び出し
		public Dictionary<long, MasterComboChallengeRewardModel> GetByComboChallengeId (int combo_challenge_id)
		{
			Dictionary<long, MasterComboChallengeRewardModel> master_combo_challenge_reward_list = new Dictionary<long, MasterComboChallengeRewardModel> ();
			
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// Rows come back in descending distance and are added keyed by distance, which the
			// primary key keeps unique within one challenge.
			string sql = "select * from master_combo_challenge_reward where combo_challenge_id = " + combo_challenge_id + " order by distance desc";
			DataTable table = sqliteDb.ExecuteQuery (sql);
			
			foreach (DataRow row in table.Rows) {
				MasterComboChallengeRewardModel master_combo_challenge_reward;
				master_combo_challenge_reward = new MasterComboChallengeRewardModel ();
				master_combo_challenge_reward.comboChallengeId = int.Parse (row ["combo_challenge_id"].ToString ());
				master_combo_challenge_reward.distance = int.Parse (row ["distance"].ToString ());
				master_combo_challenge_reward.itemIds = parseItemIds (row ["item_ids"].ToString ());
				master_combo_challenge_reward_list.Add (master_combo_challenge_reward.distance, master_combo_challenge_reward);
			}
			return master_combo_challenge_reward_list;
		}

		public MasterComboChallengeRewardModel GetNext (int combo_challenge_id, int distance)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// The filter keeps tiers strictly above the given distance, ascending, and the loop
			// returns the first: for tiers 10, 50, 100 and distance 50 the result is 100; at 100
			// nothing matches and the default comes back with distance 0 and itemIds null.
			string sql = "select * from master_combo_challenge_reward where combo_challenge_id = " + combo_challenge_id + " and " + distance +" < distance order by distance asc";
			DataTable table = sqliteDb.ExecuteQuery (sql);
			MasterComboChallengeRewardModel master_combo_challenge_reward;
			master_combo_challenge_reward = new MasterComboChallengeRewardModel ();
			foreach (DataRow row in table.Rows) {
				master_combo_challenge_reward.comboChallengeId = int.Parse (row ["combo_challenge_id"].ToString ());
				master_combo_challenge_reward.distance = int.Parse (row ["distance"].ToString ());
				master_combo_challenge_reward.itemIds = parseItemIds (row ["item_ids"].ToString ());
				return master_combo_challenge_reward;
			}
			return master_combo_challenge_reward;
		}

		/// <summary>
		/// "1,2" gives [1,2]; empty text or empty pieces add nothing, so the result is never null,
		/// and a non-numeric piece makes int.Parse throw.
		/// </summary>
		private List<int> parseItemIds (string item_ids)
		{
			List<int> item_ids_list = new List<int> ();
			if (item_ids != string.Empty) {
				string[] ids = item_ids.Split (new string[]{","}, System.StringSplitOptions.None);
				foreach (string id in ids) {
					if (id != null && id != string.Empty) {
						item_ids_list.Add (int.Parse (id));
					}
				}
			}
			return item_ids_list;
		}
	}
}
