/*
 * Keeps the search tickets the player holds in the local SQLite table user_search_ticket. Set
 * drops and rebuilds the table from a server payload, and Get reads one search's amount back. Each
 * method opens its own connection to garveto.db under persistentDataPath, so nothing is held
 * between calls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The search tickets the player holds, one row per search in user_search_ticket, rebuilt on
	/// each Set.
	/// </summary>
	public class UserSearchTicketListModel : SingletonMonoBehaviour<UserSearchTicketListModel>
	{
		public void Awake() {
			// A second instance removes only this component, not its GameObject; the first one
			// survives scene loads.
			if (this != SingletonMonoBehaviour<UserSearchTicketListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// Dropping first makes each Set a full replacement, so rows from earlier payloads
			// never linger.
			var queryDrop = "drop table if exists user_search_ticket";
			db.ExecuteQuery(queryDrop);
			var query = "create table if not exists user_search_ticket("+
				"search_id int, "+
				"amount int, primary key(search_id))";
			db.ExecuteQuery(query);
		}

		// データセット
		public void Set(Dictionary<string, object> user_search_ticket_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			foreach (object object_item in user_search_ticket_objects.Values) {
				Dictionary<string, object> user_search_ticket_object = (Dictionary<string, object>) object_item;
				if (user_search_ticket_object.ContainsKey("search_id")) {
					// With search_id as primary key, a repeated search_id keeps the amount of
					// whichever entry is enumerated last.
					var query = "insert or replace into user_search_ticket (search_id, amount) values (?, ?)";
					db.ExecuteNonQuery(query,
						int.Parse(user_search_ticket_object["search_id"].ToString()),
						int.Parse(user_search_ticket_object["amount"].ToString()));
				}
			}
		}

		// user_search_ticketを取得
		public UserSearchTicketModel Get(int search_id) {
			// No row means no tickets: amount 0.
			var model = new UserSearchTicketModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_search_ticket where search_id = ?";
			var dataTable = db.ExecuteQuery(query, search_id);
			// The primary key allows at most one row, so this loop runs once or not at all.
			foreach (DataRow row in dataTable.Rows) {
				model.amount=int.Parse(row["amount"].ToString());
			}
			return model;
		}

		public struct UserSearchTicketModel {
			public int amount;		// 枚数
		}
	}
}
