using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Garveto
{
	/// <summary>
	/// The player's eggs: one row in user_god per location and quest where the player became
	/// master, rebuilt on each MultiSet.
	/// </summary>
	public class UserGodListModel : SingletonMonoBehaviour<UserGodListModel>
	{
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserGodListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var queryDrop = "drop table if exists user_god";
			db.ExecuteQuery(queryDrop);
			var query = "create table if not exists user_god("+
				"location_id int, "+
				"quest_id int, "+
				"total_score int, "+
				"marker int, "+
				"remain_marker int, "+
				"is_got int, "+
				"last_updated_at int, primary key(location_id, quest_id))";
			db.ExecuteQuery(query);
		}

		// データセット(まとめて挿入)
		public void MultiSet(Dictionary<string, object> user_god_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");

			var rows = new List<object[]>();
			foreach (object object_item in user_god_objects.Values) {
				Dictionary<string, object> user_god_object = (Dictionary<string, object>) object_item;
				// Entries without both key columns are skipped; any other missing field throws.
				if (user_god_object.ContainsKey("location_id") &&
					user_god_object.ContainsKey("quest_id"))
				{
					rows.Add(new object[] {
						int.Parse(user_god_object["location_id"].ToString()),
						int.Parse(user_god_object["quest_id"].ToString()),
						int.Parse(user_god_object["total_score"].ToString()),
						int.Parse(user_god_object["marker"].ToString()),
						int.Parse(user_god_object["remain_marker"].ToString()),
						// As in QuestGodListModel: true/false go in as 1/0, a number as itself (0 = not hatched).
						Convert.ToInt64(user_god_object["is_got"], CultureInfo.InvariantCulture),
						long.Parse(user_god_object["last_updated_at"].ToString())
					});
				}
			}

			var query = "insert or replace into user_god ("+
				"location_id, "+
				"quest_id, "+
				"total_score, "+
				"marker, "+
				"remain_marker, "+
				"is_got, "+
				"last_updated_at) ";
			Database.MultiInsert(db, query, "?, ?, ?, ?, ?, ?, ?", rows, distinct: true);
		}

		// 1行をモデルに変換
		private static UserGodModel ReadModel(DataRow row) {
			var model = new UserGodModel();
			model.locationId=int.Parse(row["location_id"].ToString());
			model.questId=int.Parse(row["quest_id"].ToString());
			model.totalScore=int.Parse(row["total_score"].ToString());
			model.marker=int.Parse(row["marker"].ToString());
			model.remainMarker=int.Parse(row["remain_marker"].ToString());
			model.isGot=Convert.ToBoolean(int.Parse(row["is_got"].ToString()));
			model.lastUpdatedAt=long.Parse(row["last_updated_at"].ToString());
			return model;
		}

		// 全データをMapで取得
		public Dictionary<string, UserGodModel> GetAll() {
			var models = new Dictionary<string, UserGodModel>();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_god";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				var model = ReadModel(row);
				// Keys are "locationId_questId", as QuestGodListModel uses, e.g. "3_12".
				models.Add(model.locationId+"_"+model.questId, model);
			}
			return models;
		}

		// user_godを取得
		public UserGodModel Get(int location_id, int quest_id) {
			// With no matching row every field is zero; callers test locationId == 0.
			var model = new UserGodModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_god where location_id = ? and quest_id = ?";
			var dataTable = db.ExecuteQuery(query, location_id, quest_id);
			foreach (DataRow row in dataTable.Rows) {
				model = ReadModel(row);
			}
			return model;
		}

		// まだ ふか していないタマゴの数
		public int GetIsNotGotCount() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select count(*) from user_god where is_got = ?";
			var dataTable = db.ExecuteQuery(query, 0);
			return int.Parse(dataTable.Rows[0]["count(*)"].ToString());
		}

		// チュートリアル用のタマゴ
		public Dictionary<string, UserGodModel> GetTutorial() {
			var models = new Dictionary<string, UserGodModel>();
			var model = new UserGodModel();
			model.locationId = 0;
			model.questId = 0;
			// The tutorial quest result is forced to 999, one above the tutorial master's 998.
			model.totalScore = 999;
			model.marker = 0;
			model.remainMarker = 0;
			model.isGot = false;
			// Built afresh on each call, like QuestGodListModel.GetTutorial.
			model.lastUpdatedAt = TimeUtil.GetUnixTimeNow();
			models.Add("0_0", model);
			return models;
		}

		/// <summary>
		/// Eggs not hatched yet come first, the oldest (the first to be ready) at the top; hatched
		/// eggs follow. Equal entries keep location and quest order.
		/// </summary>
		public List<KeyValuePair<string, UserGodModel>> SortUserGodListModel(Dictionary<string, UserGodModel> user_god_list_model) {
			var list = new List<KeyValuePair<string, UserGodModel>>(user_god_list_model);
			list.Sort((a, b) => {
				if (a.Value.isGot != b.Value.isGot) {
					return a.Value.isGot ? 1 : -1;
				}
				if (a.Value.lastUpdatedAt != b.Value.lastUpdatedAt) {
					return a.Value.lastUpdatedAt.CompareTo(b.Value.lastUpdatedAt);
				}
				if (a.Value.locationId != b.Value.locationId) {
					return a.Value.locationId.CompareTo(b.Value.locationId);
				}
				return a.Value.questId.CompareTo(b.Value.questId);
			});
			return list;
		}

		public struct UserGodModel {
			public int locationId;		// ロケーションID
			public int questId;			// クエストID
			public int totalScore;		// トータルスコア
			public int marker;			// マーカー
			public int remainMarker;	// 残りマーカー
			public bool isGot;			// ふか済み
			public long lastUpdatedAt;	// 更新日時
		}
	}
}
