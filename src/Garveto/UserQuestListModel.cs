/*
 * Keeps a local SQLite copy of per-quest user progress and reads it back as UserQuestModel values.
 * Set rebuilds the user_quest table from a dictionary of records, and GetAll and Get turn rows
 * back into structs. SetStock and GetStock hold one looked-up record in a static field that every
 * instance shares. No connection is kept between calls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// Singleton that rebuilds and reads the user_quest table in the shared garveto.db file; every
	/// method opens its own SqliteDatabase on that path.
	/// </summary>
	public class UserQuestListModel : SingletonMonoBehaviour<UserQuestListModel> 
	{
		/// <summary>
		/// Static, so it is shared process-wide; being a struct it reads as all zeros until
		/// SetStock runs.
		/// </summary>
		public static UserQuestModel userQuestStockModel;
		
		public void Awake() {
			// Only the component that Instance returns is kept. A duplicate removes just itself,
			// since Destroy(this) targets the component and not its GameObject. The survivor's
			// GameObject persists across scene loads.
			if (this != SingletonMonoBehaviour<UserQuestListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// Dropping first means every call wipes existing rows, so the create below always
			// starts from an empty table.
			var queryDrop = "drop table if exists user_quest";
			db.ExecuteQuery(queryDrop);
			// The composite key allows one row per (location_id, quest_id) pair; score and
			// total_hi_score are text columns and are read back with long.Parse.
			var query = "create table if not exists user_quest("+
				"location_id int, "+
				"quest_id int, "+
				"play_count int, "+
				"clear_count int, "+
				"score text, "+
				"clear_time int, "+
				"combo int, "+
				"total_hi_score text, primary key(location_id, quest_id))";
			db.ExecuteQuery(query);
		}
		
		// データセット
		public void Set(Dictionary<string, object> user_quest_objects) {
			// Set replaces the whole table, so after CreateTable only the records passed here
			// remain.
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			foreach (object object_item in user_quest_objects.Values) {
				// Each value must be a string-keyed dictionary or the cast throws. Entries lacking
				// either id key are skipped, but once both are present all eight keys must exist
				// or the indexer throws KeyNotFoundException.
				Dictionary<string, object> user_quest_object = (Dictionary<string, object>) object_item;
				if (user_quest_object.ContainsKey("location_id") &&
					user_quest_object.ContainsKey("quest_id"))
				{
					// With insert or replace, a key pair that repeats in the input keeps the last
					// record iterated.
					var query = "insert or replace into user_quest ("+
							"location_id, "+
							"quest_id, "+
							"play_count, "+
							"clear_count, "+
							"score, "+
							"clear_time, "+
							"combo,"+
							"total_hi_score"+
							") values ("+
							ToSqlValue(user_quest_object["location_id"])+", "+
							ToSqlValue(user_quest_object["quest_id"])+", "+
							ToSqlValue(user_quest_object["play_count"])+", "+
							ToSqlValue(user_quest_object["clear_count"])+", "+
							ToSqlValue(user_quest_object["score"])+", "+
							ToSqlValue(user_quest_object["clear_time"])+", "+
							ToSqlValue(user_quest_object["combo"])+", "+
							ToSqlValue(user_quest_object["total_hi_score"])+")";
					db.ExecuteNonQuery(query);
				}
			}
		}

		// SQLリテラルに変換
		private static string ToSqlValue(object value) {
			// Null becomes the bare SQL NULL. Anything else is quoted with embedded quotes
			// doubled, so O'Neil becomes 'O''Neil' and 42 becomes '42'.
			if (value == null) {
				return "NULL";
			}
			return "'" + value.ToString().Replace("'", "''") + "'";
		}
		
		// 全データをMapで取得
		public Dictionary<string, UserQuestModel> GetAll() {
			var models = new Dictionary<string, UserQuestModel>();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_quest";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				var model = new UserQuestModel();
				model.locationId=int.Parse(row["location_id"].ToString());
				model.questId=int.Parse(row["quest_id"].ToString());
				model.playCount=int.Parse(row["play_count"].ToString());
				model.clearCount=int.Parse(row["clear_count"].ToString());
				model.score=long.Parse(row["score"].ToString());
				model.clearTime=int.Parse(row["clear_time"].ToString());
				model.combo=int.Parse(row["combo"].ToString());
				model.totalHiScore=long.Parse(row["total_hi_score"].ToString());
				// Keys join the two ids with an underscore, so location 3 and quest 12 give
				// "3_12". The primary key keeps the pairs unique, so Add does not meet a
				// duplicate.
				models.Add(model.locationId+"_"+model.questId, model);
			}
			return models;
		}
		
		// user_questを取得
		public UserQuestModel Get(int location_id, int quest_id) {
			var model = new UserQuestModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// Both ids are ints, so the concatenated text holds only digits and possibly a minus
			// sign.
			var query = "select * from user_quest where location_id = "+location_id.ToString()+" and quest_id = "+quest_id.ToString();
			var dataTable = db.ExecuteQuery(query);
			// The primary key allows at most one matching row; with none, the returned model keeps
			// its default zeros.
			foreach (DataRow row in dataTable.Rows) {
				model.locationId=int.Parse(row["location_id"].ToString());
				model.questId=int.Parse(row["quest_id"].ToString());
				model.playCount=int.Parse(row["play_count"].ToString());
				model.clearCount=int.Parse(row["clear_count"].ToString());
				model.score=long.Parse(row["score"].ToString());
				model.clearTime=int.Parse(row["clear_time"].ToString());
				model.combo=int.Parse(row["combo"].ToString());
				model.totalHiScore=long.Parse(row["total_hi_score"].ToString());
			}
			return model;
		}
		// ストック中のuserQuestModelを返す
		public UserQuestModel GetStock() {
			return userQuestStockModel;
		}
		// ストック中のuserQuestModelを保存
		public void SetStock(int location_id, int quest_id) {
			// Copies the looked-up struct into the static field, so later table changes do not
			// alter it.
			userQuestStockModel = this.Get(location_id, quest_id);
		}
		
		public struct UserQuestModel {
			public int locationId;		// ロケーションID
			public int questId;			// クエストID
			public int playCount;		// プレイ回数
			public int clearCount;		// クリア回数
			public long score;			// スコア
			public int clearTime;		// クリアタイム
			public int combo;			// コンボ数
			public long totalHiScore;	// トータルハイスコア
		}
	}
}
