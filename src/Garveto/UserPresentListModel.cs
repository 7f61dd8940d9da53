/*
 * Mirrors the player's presents in the SQLite table user_present and tracks the one present picked
 * for claiming. MultiSet rebuilds the table by dropping it in CreateTable and then bulk-inserting
 * the payload. GetAll and SortUserPresentListModel feed the list in deadline order. Claiming calls
 * SetStock, which copies a row into the private stock, and then ClearStock, which deletes that row
 * and empties the stock.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The player's post box in user_present, rebuilt on each MultiSet, plus the one present
	/// picked for claiming (the stock).
	/// </summary>
	public class UserPresentListModel : SingletonMonoBehaviour<UserPresentListModel>
	{
		// 受け取り中のプレゼント
		private UserPresentModel userPresentStockModel;

		/// <summary>
		/// A duplicate instance removes only this component and skips DontDestroyOnLoad, so just
		/// the registered instance lives across scenes.
		/// </summary>
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserPresentListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// Because of the drop, presents missing from the payload disappear on every MultiSet.
			var queryDrop = "drop table if exists user_present";
			db.ExecuteQuery(queryDrop);
			var query = "create table if not exists user_present("+
				"present_id int, "+
				"type int, "+
				"value int, "+
				"amount int, "+
				"description text, "+
				"limited_at int, primary key(present_id))";
			db.ExecuteQuery(query);
		}

		// データセット(まとめて挿入)
		public void MultiSet(Dictionary<string, object> user_present_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");

			var rows = new List<object[]>();
			foreach (object object_item in user_present_objects.Values) {
				Dictionary<string, object> user_present_object = (Dictionary<string, object>) object_item;
				// Entries without present_id are skipped. Any other missing key throws while the
				// rows are still being collected, which leaves the freshly dropped table empty.
				if (user_present_object.ContainsKey("present_id")) {
					rows.Add(new object[] {
						int.Parse(user_present_object["present_id"].ToString()),
						int.Parse(user_present_object["type"].ToString()),
						int.Parse(user_present_object["value"].ToString()),
						int.Parse(user_present_object["amount"].ToString()),
						Convert.ToString(user_present_object["description"]),
						long.Parse(user_present_object["limited_at"].ToString())
					});
				}
			}

			var query = "insert or replace into user_present ("+
				"present_id, "+
				"type, "+
				"value, "+
				"amount, "+
				"description, "+
				"limited_at) ";
			// The query stops after the column list, and MultiInsert gets the one-row placeholder
			// group and the collected rows to complete it.
			Database.MultiInsert(db, query, "?, ?, ?, ?, ?, ?", rows, distinct: true);
		}

		// 1行をモデルに変換
		private static UserPresentModel ReadModel(DataRow row) {
			var model = new UserPresentModel();
			model.presentId=int.Parse(row["present_id"].ToString());
			model.type=int.Parse(row["type"].ToString());
			model.value=int.Parse(row["value"].ToString());
			model.amount=int.Parse(row["amount"].ToString());
			model.description=row["description"].ToString();
			model.limitedAt=long.Parse(row["limited_at"].ToString());
			return model;
		}

		// 全データをMapで取得
		public Dictionary<int, UserPresentModel> GetAll() {
			var models = new Dictionary<int, UserPresentModel>();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_present";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				var model = ReadModel(row);
				// Add would throw on a repeated key, and the present_id primary key prevents that.
				models.Add(model.presentId, model);
			}
			return models;
		}

		// user_presentを取得
		private UserPresentModel Get(int present_id) {
			// With no matching row every field is zero and presentId 0 means "none".
			var model = new UserPresentModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_present where present_id = ?";
			var dataTable = db.ExecuteQuery(query, present_id);
			foreach (DataRow row in dataTable.Rows) {
				// A lookup by primary key yields at most one row, so this assigns at most once.
				model = ReadModel(row);
			}
			return model;
		}

		/// <summary>
		/// The post box order: the present whose deadline comes first is at the top; equal
		/// deadlines keep present id order.
		/// </summary>
		public List<KeyValuePair<int, UserPresentModel>> SortUserPresentListModel(Dictionary<int, UserPresentModel> user_present_list_model) {
			var list = new List<KeyValuePair<int, UserPresentModel>>(user_present_list_model);
			// For example, deadline 300 with id 7, deadline 100 with id 9, and deadline 100 with
			// id 4 come out in the order id 4, id 9, id 7.
			list.Sort((a, b) => {
				if (a.Value.limitedAt != b.Value.limitedAt) {
					return a.Value.limitedAt.CompareTo(b.Value.limitedAt);
				}
				return a.Value.presentId.CompareTo(b.Value.presentId);
			});
			return list;
		}

		// ストック中のプレゼントを返す
		public UserPresentModel GetStock() {
			return userPresentStockModel;
		}

		// 受け取るプレゼントをストック
		public void SetStock(int present_id) {
			// The stock is a copy taken now, so a later MultiSet does not change it, and an
			// unknown id stores the all-zero model.
			userPresentStockModel = this.Get(present_id);
		}

		// プレゼントを受け取る(＝ストック中のプレゼントを削除し、ストックを空にする)
		public void ClearStock() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "delete from user_present where present_id = ?";
			// The delete has to use the stocked id before the stock is reset, because resetting
			// first would delete by id 0.
			db.ExecuteNonQuery(query, userPresentStockModel.presentId);
			// An empty stock (presentId 0) makes the next claim-all send no present_id.
			userPresentStockModel = new UserPresentModel();
		}

		/// <summary>
		/// As a struct, GetStock returns a copy, so callers cannot change the stock except through
		/// SetStock and ClearStock.
		/// </summary>
		public struct UserPresentModel {
			public int presentId;		// プレゼントID
			public int type;			// 種類
			public int value;			// 値
			public int amount;			// 数量
			public string description;	// 説明
			public long limitedAt;		// 受け取り期限
		}
	}
}
