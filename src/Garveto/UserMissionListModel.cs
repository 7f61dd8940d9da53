using UnityEngine;
using System;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The player's progress for each mission type (1: locations mastered, 2: kinds of
	/// characters collected), one row per type in user_mission.
	/// </summary>
	public class UserMissionListModel : SingletonMonoBehaviour<UserMissionListModel>
	{
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserMissionListModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// テーブルを作成
		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// No drop: Database.DBCopy calls this on every start, so the rows must stay.
			var query = "create table if not exists user_mission("+
				"mission_type int, "+
				"mission_value int, primary key(mission_type))";
			db.ExecuteQuery(query);
		}

		// データセット(まとめて挿入)
		public void MultiSet(Dictionary<string, object> user_mission_objects) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			// The rows are emptied here instead, so MultiSet still replaces the whole table.
			var queryDelete = "delete from user_mission";
			db.ExecuteNonQuery(queryDelete);

			var rows = new List<object[]>();
			foreach (object object_item in user_mission_objects.Values) {
				Dictionary<string, object> user_mission_object = (Dictionary<string, object>) object_item;
				if (user_mission_object.ContainsKey("mission_type")) {
					rows.Add(new object[] {
						int.Parse(user_mission_object["mission_type"].ToString()),
						int.Parse(user_mission_object["mission_value"].ToString())
					});
				}
			}

			var query = "insert or replace into user_mission (mission_type, mission_value) ";
			Database.MultiInsert(db, query, "?, ?", rows, distinct: true);
		}

		// 全データをMapで取得(キーはミッションの種類)
		public Dictionary<int, UserMissionModel> GetAll() {
			var models = new Dictionary<int, UserMissionModel>();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_mission";
			var dataTable = db.ExecuteQuery(query);
			foreach (DataRow row in dataTable.Rows) {
				var model = new UserMissionModel();
				model.missionValue=int.Parse(row["mission_value"].ToString());
				models.Add(int.Parse(row["mission_type"].ToString()), model);
			}
			return models;
		}

		// user_missionを取得
		public UserMissionModel Get(int mission_type) {
			// A type with no row gives missionValue 0.
			var model = new UserMissionModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_mission where mission_type = ?";
			var dataTable = db.ExecuteQuery(query, mission_type);
			foreach (DataRow row in dataTable.Rows) {
				model.missionValue=int.Parse(row["mission_value"].ToString());
			}
			return model;
		}

		public struct UserMissionModel {
			public int missionValue;	// 達成値
		}
	}
}
