/*
 * Mirrors the player's per-character record in SQLite: how many of each character were got, and
 * whether its heart and its subspecies have been received. MultiSet turns the server's true/false
 * fields into 1 and 0 and passes all rows to Database.MultiInsert. ReadModel turns them back into
 * bools for both GetAll and Get. Each call opens the database file on its own.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The library: one row in user_character_history per character the player has ever got,
	/// rebuilt on each MultiSet.
	/// </summary>
	public class UserCharacterHistoryListModel : SingletonMonoBehaviour<UserCharacterHistoryListModel>
	{
		/// <summary>
		/// Extra copies remove their component; the kept one outlives scene loads.
		/// </summary>
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserCharacterHistoryListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			// Unlike the master tables, there is no drop switch: every call wipes the history.
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var queryDrop = "drop table if exists user_character_history";
			db.ExecuteQuery(queryDrop);
			var query = "create table if not exists user_character_history("+
				"character_id int, "+
				"count int, "+
				"is_got_heart int, "+
				"is_got_subspecies int, primary key(character_id))";
			db.ExecuteQuery(query);
		}

		// データセット(まとめて挿入)
		public void MultiSet(Dictionary<string, object> user_character_history_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");

			var rows = new List<object[]>();
			foreach (object object_item in user_character_history_objects.Values) {
				Dictionary<string, object> user_character_history_object = (Dictionary<string, object>) object_item;
				// Entries without character_id are skipped; any other missing field throws.
				if (user_character_history_object.ContainsKey("character_id")) {
					// bool.Parse accepts only "True" or "False" in any letter case, so a server
					// value of 1 or 0 throws FormatException here.
					rows.Add(new object[] {
						int.Parse(user_character_history_object["character_id"].ToString()),
						int.Parse(user_character_history_object["count"].ToString()),
						bool.Parse(user_character_history_object["is_got_heart"].ToString()) ? 1 : 0,
						bool.Parse(user_character_history_object["is_got_subspecies"].ToString()) ? 1 : 0
					});
				}
			}

			var query = "insert or replace into user_character_history ("+
				"character_id, "+
				"count, "+
				"is_got_heart, "+
				"is_got_subspecies) ";
			// Each row array must match the four placeholders in count and in column order.
			Database.MultiInsert(db, query, "?, ?, ?, ?", rows, distinct: true);
		}

		// 1行をモデルに変換
		private static UserCharacterHistoryModel ReadModel(DataRow row) {
			var model = new UserCharacterHistoryModel();
			model.characterId=int.Parse(row["character_id"].ToString());
			model.count=int.Parse(row["count"].ToString());
			// Any nonzero stored value reads as true; 1 and 0 are what MultiSet writes.
			model.isGotHeart=Convert.ToBoolean(int.Parse(row["is_got_heart"].ToString()));
			model.isGotSubspecies=Convert.ToBoolean(int.Parse(row["is_got_subspecies"].ToString()));
			return model;
		}

		// 全データをMapで取得(キーはcharacterId)
		public Dictionary<int, UserCharacterHistoryModel> GetAll() {
			// The query has no order by, so dictionary order follows whatever order SQLite
			// returns; look models up by characterId rather than relying on order.
			var models = new Dictionary<int, UserCharacterHistoryModel>();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_character_history";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				var model = ReadModel(row);
				models.Add(model.characterId, model);
			}
			return models;
		}

		// user_character_historyを取得
		public UserCharacterHistoryModel Get(int character_id) {
			// A character never got gives every field zero; the library tests characterId == 0.
			var model = new UserCharacterHistoryModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_character_history where character_id = ?";
			var dataTable = db.ExecuteQuery(query, character_id);
			foreach (DataRow row in dataTable.Rows) {
				model = ReadModel(row);
			}
			return model;
		}

		/// <summary>
		/// A value type: Get and GetAll hand out copies, so changing a returned model does not
		/// touch the table.
		/// </summary>
		public struct UserCharacterHistoryModel {
			public int characterId;			// キャラクターID
			public int count;				// なかまにした数
			public bool isGotHeart;			// 心を受け取り済み
			public bool isGotSubspecies;	// 亜種をゲット済み
		}
	}
}
