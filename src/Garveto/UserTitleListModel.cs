/*
 * Stores the title IDs the player has earned in the local SQLite table user_title. MultiSet drops
 * and rebuilds the table, then inserts the titles in one batched statement through
 * Database.MultiInsert. GetAll returns them keyed by ID, and Get looks up one. Each method opens
 * its own connection to garveto.db under persistentDataPath.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The titles the player has earned, one row per title in user_title, rebuilt on each
	/// MultiSet.
	/// </summary>
	public class UserTitleListModel : SingletonMonoBehaviour<UserTitleListModel>
	{
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserTitleListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var queryDrop = "drop table if exists user_title";
			db.ExecuteQuery(queryDrop);
			// title_id is the only column and the primary key, so a row's presence is the whole
			// record.
			var query = "create table if not exists user_title(title_id int, primary key(title_id))";
			db.ExecuteQuery(query);
		}

		// データセット(まとめて挿入)
		public void MultiSet(Dictionary<string, object> user_title_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");

			// Each row is a one-element parameter array matching the single "?" placeholder passed
			// to MultiInsert.
			var rows = new List<object[]>();
			foreach (object object_item in user_title_objects.Values) {
				Dictionary<string, object> user_title_object = (Dictionary<string, object>) object_item;
				if (user_title_object.ContainsKey("title_id")) {
					rows.Add(new object[] { int.Parse(user_title_object["title_id"].ToString()) });
				}
			}

			var query = "insert or replace into user_title (title_id) ";
			// With insert or replace and the primary key, a title listed twice ends up as a single
			// row.
			Database.MultiInsert(db, query, "?", rows, distinct: true);
		}

		// 全データをMapで取得
		public Dictionary<int, UserTitleModel> GetAll() {
			var models = new Dictionary<int, UserTitleModel>();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_title";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				var model = new UserTitleModel();
				model.titleId=int.Parse(row["title_id"].ToString());
				// Add cannot meet a duplicate key here, because title_id is the table's primary
				// key.
				models.Add(model.titleId, model);
			}
			return models;
		}

		// user_titleを取得
		public UserTitleModel Get(int title_id) {
			// A title not earned gives titleId 0.
			var model = new UserTitleModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_title where title_id = ?";
			var dataTable = db.ExecuteQuery(query, title_id);
			foreach (DataRow row in dataTable.Rows) {
				model.titleId=int.Parse(row["title_id"].ToString());
			}
			return model;
		}

		public struct UserTitleModel {
			public int titleId;		// 称号ID
		}
	}
}
