using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The player's best clear time for each travel quest, one row per travel and quest in
	/// user_travel.
	/// </summary>
	public class UserTravelListModel : SingletonMonoBehaviour<UserTravelListModel>
	{
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserTravelListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// No drop: Database.DBCopy calls this on every start, so the rows must stay.
			var query = "create table if not exists user_travel("+
				"travel_id int, "+
				"quest_id int, "+
				"clear_time int, primary key(travel_id, quest_id))";
			db.ExecuteQuery(query);
		}

		// データセット
		public void Set(Dictionary<string, object> user_travel_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// The rows are emptied here instead, so Set still replaces the whole table.
			var queryDelete = "delete from user_travel";
			db.ExecuteNonQuery(queryDelete);
			foreach (object object_item in user_travel_objects.Values) {
				Dictionary<string, object> user_travel_object = (Dictionary<string, object>) object_item;
				if (user_travel_object.ContainsKey("travel_id") &&
					user_travel_object.ContainsKey("quest_id"))
				{
					var query = "insert or replace into user_travel (travel_id, quest_id, clear_time) values (?, ?, ?)";
					db.ExecuteNonQuery(query,
						int.Parse(user_travel_object["travel_id"].ToString()),
						int.Parse(user_travel_object["quest_id"].ToString()),
						int.Parse(user_travel_object["clear_time"].ToString()));
				}
			}
		}

		// user_travelを取得
		public UserTravelModel Get(int travel_id, int quest_id) {
			// An uncleared travel quest has no row: travelId 0 and clearTime 0.
			var model = new UserTravelModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_travel where travel_id = ? and quest_id = ?";
			var dataTable = db.ExecuteQuery(query, travel_id, quest_id);
			foreach (DataRow row in dataTable.Rows) {
				model.travelId=int.Parse(row["travel_id"].ToString());
				model.clearTime=int.Parse(row["clear_time"].ToString());
			}
			return model;
		}

		public struct UserTravelModel {
			public int travelId;		// りょこうID
			public int clearTime;		// クリアタイム
		}
	}
}
