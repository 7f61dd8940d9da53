/*
 * Stores combo challenge master rows, each tying a quest to an open and close time, in the SQLite
 * file, and picks the one running now. Set rebuilds the table, GetAll and Get map rows to
 * MasterComboChallengeModel, and GetInSchedule scans GetAll against TimeUtil.GetUnixTimeNow.
 * stockMasterComboChallengeModel is a slot other code can fill with a chosen model.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterComboChallengeListModel : SingletonMonoBehaviour<MasterComboChallengeListModel>
	{
		public MasterComboChallengeModel stockMasterComboChallengeModel;

		public void Awake ()
		{
			// A second instance removes only this component and keeps its GameObject; the first
			// one survives scene loads.
			if (this != SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// With drop false an existing table and its rows are kept, because the create uses if
			// not exists.
			if (drop) {
				string drop_sql = "drop table if exists master_combo_challenge";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_combo_challenge(combo_challenge_id int, quest_id int, open_at text, close_at text, description text, primary key(combo_challenge_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_combo_challenge_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// Entries without combo_challenge_id are skipped and a repeated id replaces the
			// earlier row; open_at and close_at are written unquoted as the values' text, and only
			// description is quoted and escaped.
			foreach (object obj in master_combo_challenge_objects.Values) {
				Dictionary<string, object> combo_masetr_dict = (Dictionary<string, object>)obj;
				if (combo_masetr_dict.ContainsKey ("combo_challenge_id")) {
					string insert_sql = "insert or replace into master_combo_challenge (combo_challenge_id, quest_id, open_at, close_at, description) values(" +
						combo_masetr_dict ["combo_challenge_id"] + ", " +
						combo_masetr_dict ["quest_id"] + ", " +
						combo_masetr_dict ["open_at"] + ", " +
						combo_masetr_dict ["close_at"] + ", \"" +
						EscapeText (combo_masetr_dict ["description"]) + "\")";
					sqliteDb.ExecuteNonQuery (insert_sql);
				}
			}
		}

		private static string EscapeText (object value)
		{
			return System.Convert.ToString (value).Replace ("\"", "\"\"");
		}

		public Dictionary<int, MasterComboChallengeModel> GetAll ()
		{
			Dictionary<int, MasterComboChallengeModel> master_combo_challenge_list = new Dictionary<int, MasterComboChallengeModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_combo_challenge";
			DataTable table = sqliteDb.ExecuteQuery (sql);

			foreach (DataRow row in table.Rows) {
				MasterComboChallengeModel master_combo_challenge;
				master_combo_challenge = new MasterComboChallengeModel ();
				master_combo_challenge.comboChallengeId = int.Parse (row ["combo_challenge_id"].ToString ());
				master_combo_challenge.questId = int.Parse (row ["quest_id"].ToString ());
				// open_at and close_at are read with long.Parse, so stored text that is not an
				// integer throws FormatException.
				master_combo_challenge.openAt = long.Parse (row ["open_at"].ToString ());
				master_combo_challenge.closeAt = long.Parse (row ["close_at"].ToString ());
				master_combo_challenge.description = row ["description"].ToString ();
				master_combo_challenge_list.Add (master_combo_challenge.comboChallengeId, master_combo_challenge);
			}

			return master_combo_challenge_list;
		}

		public MasterComboChallengeModel GetInSchedule ()
		{
			Dictionary<int, MasterComboChallengeModel> all = GetAll ();

			if (all != null) {
				// Returns the first model whose window contains now, both ends inclusive: with
				// openAt 1000 and closeAt 2000, now 2000 matches and 2001 does not. If windows
				// overlap, the pick follows dictionary enumeration order.
				foreach (MasterComboChallengeModel model in all.Values) {
					// 開催時間確認
					if (model.openAt <= TimeUtil.GetUnixTimeNow () && TimeUtil.GetUnixTimeNow () <= model.closeAt) {
						return model;
					}
				}
			}
			// With no running challenge the default struct comes back, with comboChallengeId 0 and
			// description null.
			return default(MasterComboChallengeModel);
		}

		/// <summary>
		/// openAt and closeAt are compared against TimeUtil.GetUnixTimeNow in GetInSchedule.
		/// </summary>
		public struct MasterComboChallengeModel
		{
			public int comboChallengeId;
			public int questId;
			public long openAt;
			public long closeAt;
			public string description;
		}

		public MasterComboChallengeModel Get (int combo_challenge_id)
		{
			MasterComboChallengeModel master_combo_challenge;
			// No matching row leaves the default: ids and times 0, description null.
			master_combo_challenge = new MasterComboChallengeModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_combo_challenge where combo_challenge_id = " + combo_challenge_id.ToString ();
			DataTable table = sqliteDb.ExecuteQuery (sql);

			foreach (DataRow row in table.Rows) {
				master_combo_challenge.comboChallengeId = int.Parse (row ["combo_challenge_id"].ToString ());
				master_combo_challenge.questId = int.Parse (row ["quest_id"].ToString ());
				master_combo_challenge.openAt = long.Parse (row ["open_at"].ToString ());
				master_combo_challenge.closeAt = long.Parse (row ["close_at"].ToString ());
				master_combo_challenge.description = row ["description"].ToString ();
			}
			return master_combo_challenge;
		}
	}
}
