using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The player's ranking group in user_ranking, rebuilt on each Set; the player's own row is
	/// the one whose is_own_ranking is not 0: it holds the player's rank, which the ranking
	/// screens show. The point fields hold the last ranking quest's
	/// result, filled by StateQuest.
	/// </summary>
	public class UserRankingListModel : SingletonMonoBehaviour<UserRankingListModel>
	{
		// ランキングクエスト結果
		public int BaseRankingPoint;
		public int LocationBonusPoint;
		public int CharacterBonusPoint;
		public int TotalRankingPoint;
		// ポイント報酬(null のこともある)
		public Dictionary<string, object> PointRewards;

		public void Awake() {
			if (this != SingletonMonoBehaviour<UserRankingListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var queryDrop = "drop table if exists user_ranking";
			db.ExecuteQuery(queryDrop);
			// No primary key: two players of a group may share a rank.
			var query = "create table if not exists user_ranking("+
				"ranking_id int, "+
				"ranking int, "+
				"point int, "+
				"name text, "+
				"title_id int, "+
				"character_id1 int, "+
				"character_id2 int, "+
				"character_id3 int, "+
				"character_id4 int, "+
				"is_own_ranking int)";
			db.ExecuteQuery(query);
		}

		// データセット
		public void Set(Dictionary<string, object> user_ranking_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			foreach (object object_item in user_ranking_objects.Values) {
				Dictionary<string, object> user_ranking_object = (Dictionary<string, object>) object_item;
				if (user_ranking_object.ContainsKey("ranking_id")) {
					var query = "insert into user_ranking ("+
						"ranking_id, "+
						"ranking, "+
						"point, "+
						"name, "+
						"title_id, "+
						"character_id1, "+
						"character_id2, "+
						"character_id3, "+
						"character_id4, "+
						"is_own_ranking"+
						") values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
					db.ExecuteNonQuery(query,
						int.Parse(user_ranking_object["ranking_id"].ToString()),
						int.Parse(user_ranking_object["ranking"].ToString()),
						int.Parse(user_ranking_object["point"].ToString()),
						System.Convert.ToString(user_ranking_object["name"]),
						int.Parse(user_ranking_object["title_id"].ToString()),
						int.Parse(user_ranking_object["character_id1"].ToString()),
						int.Parse(user_ranking_object["character_id2"].ToString()),
						int.Parse(user_ranking_object["character_id3"].ToString()),
						int.Parse(user_ranking_object["character_id4"].ToString()),
						int.Parse(user_ranking_object["is_own_ranking"].ToString()));
				}
			}
		}

		// 1行をモデルに変換
		private static UserRankingModel ReadModel(DataRow row) {
			var model = new UserRankingModel();
			model.rankingId=int.Parse(row["ranking_id"].ToString());
			model.ranking=int.Parse(row["ranking"].ToString());
			model.point=int.Parse(row["point"].ToString());
			model.name=row["name"].ToString();
			model.titleId=int.Parse(row["title_id"].ToString());
			model.characterId1=int.Parse(row["character_id1"].ToString());
			model.characterId2=int.Parse(row["character_id2"].ToString());
			model.characterId3=int.Parse(row["character_id3"].ToString());
			model.characterId4=int.Parse(row["character_id4"].ToString());
			model.isOwnRanking=int.Parse(row["is_own_ranking"].ToString());
			return model;
		}

		// 自分のランキングを取得
		public UserRankingModel Get() {
			// Without an own row every field is zero; callers test rankingId == 0.
			var model = new UserRankingModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_ranking where is_own_ranking <> ?";
			var dataTable = db.ExecuteQuery(query, 0);
			foreach (DataRow row in dataTable.Rows) {
				model = ReadModel(row);
			}
			return model;
		}

		/// <summary>
		/// The whole group, own row included, in rank order; keys are the positions 1, 2, 3...
		/// in that order.
		/// </summary>
		public Dictionary<int, UserRankingModel> GetList() {
			var models = new Dictionary<int, UserRankingModel>();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_ranking order by ranking, rowid";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				models.Add(models.Count + 1, ReadModel(row));
			}
			return models;
		}

		public struct UserRankingModel {
			public int rankingId;		// ランキングID
			public int ranking;			// 順位
			public int point;			// ポイント
			public string name;			// 名前
			public int titleId;			// 称号ID
			public int characterId1;	// デッキのキャラクターID
			public int characterId2;
			public int characterId3;
			public int characterId4;
			public int isOwnRanking;	// 自分の行なら自分の順位、他は0
		}
	}
}
