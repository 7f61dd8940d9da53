using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterRankingQuestListModel : SingletonMonoBehaviour<MasterRankingQuestListModel>
	{
		/// <summary>
		/// The ranking quest chosen on the map; its rankingId is sent with the quest result.
		/// </summary>
		public MasterRankingQuestModel stockMasterRankingQuestModel;

		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_ranking_quest";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			// Callers look a quest up by ranking and the difficulty of the location's own quest, so
			// each row carries a difficulty and the pair is the key.
			string create_sql = "create table if not exists master_ranking_quest(ranking_id int, difficulty int, quest_id int, primary key(ranking_id, difficulty))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void MultiSet (Dictionary<string, object> master_ranking_quest_objects)
		{
			CreateTable ();

			List<object[]> rows = new List<object[]> ();
			foreach (object obj in master_ranking_quest_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				if (dict.ContainsKey ("ranking_id")) {
					rows.Add (new object[] {
						int.Parse (dict ["ranking_id"].ToString ()),
						int.Parse (dict ["difficulty"].ToString ()),
						int.Parse (dict ["quest_id"].ToString ())
					});
				}
			}
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			Database.MultiInsert (sqliteDb, "insert or replace into master_ranking_quest (ranking_id, difficulty, quest_id) ", "?, ?, ?", rows);
		}

		public struct MasterRankingQuestModel
		{
			public int rankingId;
			public int questId;
		}

		/// <summary>
		/// An unknown pair returns a model with rankingId 0, which callers read as no ranking quest.
		/// </summary>
		public MasterRankingQuestModel Get (int ranking_id, int difficulty)
		{
			MasterRankingQuestModel master_ranking_quest;
			master_ranking_quest = new MasterRankingQuestModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_ranking_quest where ranking_id = ? and difficulty = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, ranking_id, difficulty);
			foreach (DataRow row in table.Rows) {
				master_ranking_quest.rankingId = int.Parse (row ["ranking_id"].ToString ());
				master_ranking_quest.questId = int.Parse (row ["quest_id"].ToString ());
			}

			return master_ranking_quest;
		}
	}
}
