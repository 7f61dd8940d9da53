/*
 * Keeps the player's combo challenge records in the SQLite table user_combo_challenge and holds
 * the last run's results in public fields. Set rebuilds the table through CreateTable and then
 * inserts the given entries, so the table holds only the last payload. Get reads the table back
 * into a struct value. Each method opens its own connection to the same database file.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The player's combo challenge records in user_combo_challenge, rebuilt on each Set. The
	/// stock model and the fields below hold the last challenge run, filled by StateQuest.
	/// </summary>
	public class UserComboChallengeListModel : SingletonMonoBehaviour<UserComboChallengeListModel>
	{
		// 直前のコンボチャレンジ結果(StateQuest が各フィールドに書き込むので、フィールドであること)
		public UserComboChallengeModel userComboChallengeStockModel;
		public int LastDamage;
		public long BestRecord;
		// 距離ごとの報酬(null のこともある)
		public Dictionary<string, object> Rewards;

		/// <summary>
		/// Singleton guard: a second instance destroys only this component, not its GameObject, and
		/// returns before DontDestroyOnLoad, so only the registered instance survives scene loads.
		/// </summary>
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserComboChallengeListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// Dropping first means the create below always builds an empty table, so old
			// challenges never outlive a Set.
			var queryDrop = "drop table if exists user_combo_challenge";
			db.ExecuteQuery(queryDrop);
			var query = "create table if not exists user_combo_challenge("+
				"combo_challenge_id int, "+
				"distance int, "+
				"combo int, "+
				"start_location text, "+
				"start_latitude real, "+
				"start_longitude real, "+
				"finish_location text, "+
				"finish_latitude real, "+
				"finish_longitude real, primary key(combo_challenge_id))";
			db.ExecuteQuery(query);
		}

		// データセット
		public void Set(Dictionary<string, object> user_combo_challenge_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// Only the dictionary's values are read and its keys are ignored; each value must be a
			// Dictionary<string, object> or the cast throws.
			foreach (object object_item in user_combo_challenge_objects.Values) {
				Dictionary<string, object> user_combo_challenge_object = (Dictionary<string, object>) object_item;
				// Entries without combo_challenge_id are skipped, but any other missing key throws
				// from the indexer, and rows inserted before that stay in the table.
				if (user_combo_challenge_object.ContainsKey("combo_challenge_id")) {
					var query = "insert or replace into user_combo_challenge ("+
						"combo_challenge_id, "+
						"distance, "+
						"combo, "+
						"start_location, "+
						"start_latitude, "+
						"start_longitude, "+
						"finish_location, "+
						"finish_latitude, "+
						"finish_longitude"+
						") values (?, ?, ?, ?, ?, ?, ?, ?, ?)";
					// Numbers go through ToString and Parse, so 1200 and "1200" are both accepted
					// and a null throws. The two location fields use Convert.ToString, which turns
					// null into an empty string.
					db.ExecuteNonQuery(query,
						int.Parse(user_combo_challenge_object["combo_challenge_id"].ToString()),
						long.Parse(user_combo_challenge_object["distance"].ToString()),
						int.Parse(user_combo_challenge_object["combo"].ToString()),
						Convert.ToString(user_combo_challenge_object["start_location"]),
						double.Parse(user_combo_challenge_object["start_latitude"].ToString()),
						double.Parse(user_combo_challenge_object["start_longitude"].ToString()),
						Convert.ToString(user_combo_challenge_object["finish_location"]),
						double.Parse(user_combo_challenge_object["finish_latitude"].ToString()),
						double.Parse(user_combo_challenge_object["finish_longitude"].ToString()));
				}
			}
		}

		// 現在のコンボチャレンジ記録を取得
		public UserComboChallengeModel Get() {
			// An empty table gives comboChallengeId 0 (no record yet); with several rows the one
			// with the highest id, the latest challenge, is kept.
			var model = new UserComboChallengeModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_combo_challenge order by combo_challenge_id";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				// The coordinates, stored as real, are parsed into float here and so keep only
				// about seven significant digits.
				model.comboChallengeId=int.Parse(row["combo_challenge_id"].ToString());
				model.distance=long.Parse(row["distance"].ToString());
				model.combo=int.Parse(row["combo"].ToString());
				model.startLocation=row["start_location"].ToString();
				model.startLatitude=float.Parse(row["start_latitude"].ToString());
				model.startLongitude=float.Parse(row["start_longitude"].ToString());
				model.finishLocation=row["finish_location"].ToString();
				model.finishLatitude=float.Parse(row["finish_latitude"].ToString());
				model.finishLongitude=float.Parse(row["finish_longitude"].ToString());
			}
			return model;
		}

		/// <summary>
		/// Because this is a struct, Get hands out a copy, and an unset model has every number 0
		/// and both strings null.
		/// </summary>
		public struct UserComboChallengeModel {
			public int comboChallengeId;	// コンボチャレンジID
			public long distance;			// 距離(m)
			public int combo;				// コンボ数
			public string startLocation;	// 開始地点
			public float startLatitude;
			public float startLongitude;
			public string finishLocation;	// 到着地点
			public float finishLatitude;
			public float finishLongitude;
		}
	}
}
