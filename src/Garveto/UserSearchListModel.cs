using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// How many times the player has drawn each search (crane), one row per search in
	/// user_search.
	/// </summary>
	public class UserSearchListModel : SingletonMonoBehaviour<UserSearchListModel>
	{
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserSearchListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// No drop: Database.DBCopy calls this on every start, so the rows must stay.
			var query = "create table if not exists user_search("+
				"search_id int, "+
				"draw_count int, primary key(search_id))";
			db.ExecuteQuery(query);
		}

		// データセット
		public void Set(Dictionary<string, object> user_search_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// The rows are emptied here instead, so Set still replaces the whole table.
			var queryDelete = "delete from user_search";
			db.ExecuteNonQuery(queryDelete);
			foreach (object object_item in user_search_objects.Values) {
				Dictionary<string, object> user_search_object = (Dictionary<string, object>) object_item;
				if (user_search_object.ContainsKey("search_id")) {
					var query = "insert or replace into user_search (search_id, draw_count) values (?, ?)";
					db.ExecuteNonQuery(query,
						int.Parse(user_search_object["search_id"].ToString()),
						int.Parse(user_search_object["draw_count"].ToString()));
				}
			}
		}

		// user_searchを取得
		public UserSearchModel Get(int search_id) {
			// A search never drawn has no row and gives drawCount 0.
			var model = new UserSearchModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_search where search_id = ?";
			var dataTable = db.ExecuteQuery(query, search_id);
			foreach (DataRow row in dataTable.Rows) {
				model.drawCount=int.Parse(row["draw_count"].ToString());
			}
			return model;
		}

		public struct UserSearchModel {
			public int drawCount;		// ドロー回数
		}
	}
}
