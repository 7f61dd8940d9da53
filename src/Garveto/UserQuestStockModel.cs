/*
 * Stores a pending quest result (score plus time and combo bonuses) in the user_quest_stock table
 * of the shared garveto.db and reads it back as a StockModel. Set rebuilds the table and writes
 * one record, and Get reads whatever rows it holds. Each method opens its own SqliteDatabase on
 * the same path. The Awake guard keeps one persistent instance across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class UserQuestStockModel : SingletonMonoBehaviour<UserQuestStockModel> 
	{
		
		public void Awake() {
			if (this != SingletonMonoBehaviour<UserQuestStockModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		public void CreateTable() {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var queryDrop = "drop table if exists user_quest_stock";
			db.ExecuteQuery(queryDrop);
			// Keyed by location_id alone, so the table holds at most one row per location.
			var query = "create table if not exists user_quest_stock ("+
				"location_id int, "+
				"quest_id int, "+
				"score text, "+
				"clear_time_bonus int, "+
				"combo_bonus int, "+
				"total_score text, primary key(location_id))";
			db.ExecuteQuery(query);
		}
		
		public void Set(object user_quest_stock_object) {
			// Rebuilding drops earlier rows, so after Set the table holds at most this one record.
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");

			Dictionary<string, object> user_quest_stock_dict = (Dictionary<string, object>) user_quest_stock_object;
				
			// Without location_id nothing is written and the table stays empty. With it, all six
			// keys must be present or the indexer throws.
			if (user_quest_stock_dict.ContainsKey("location_id") ) {
					var query = "insert or replace into user_quest_stock ("+
						"location_id, "+
						"quest_id, "+
						"score, "+
						"clear_time_bonus, "+
						"combo_bonus, "+
						"total_score"+
						") values ("+
						ToSqlValue(user_quest_stock_dict["location_id"])+", "+
						ToSqlValue(user_quest_stock_dict["quest_id"])+", "+
						ToSqlValue(user_quest_stock_dict["score"])+", "+
						ToSqlValue(user_quest_stock_dict["clear_time_bonus"])+", "+
						ToSqlValue(user_quest_stock_dict["combo_bonus"])+", "+
						ToSqlValue(user_quest_stock_dict["total_score"])+")";
					db.ExecuteNonQuery(query);
			}
		}

		private static string ToSqlValue(object value) {
			if (value == null) {
				return "NULL";
			}
			return "'" + value.ToString().Replace("'", "''") + "'";
		}

		public StockModel Get() {
			var model = new StockModel();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			var query = "select * from user_quest_stock";
			var dataTable = db.ExecuteQuery(query);
			// With no rows the model keeps its default zeros; with several, the last row read
			// overwrites the others.
			foreach (DataRow row in dataTable.Rows) {
				model.locationId=int.Parse(row["location_id"].ToString());
				model.questId=int.Parse(row["quest_id"].ToString());
				model.score=long.Parse(row["score"].ToString());
				model.clearTimeBonus=int.Parse(row["clear_time_bonus"].ToString());
				model.comboBonus=int.Parse(row["combo_bonus"].ToString());
				model.totalScore=long.Parse(row["total_score"].ToString());
			}
			return model;
		}
		
		public struct StockModel {
			public int locationId;		// ロケーションID
			public int questId;			// クエストID
			public long score;			// スコア
			public int clearTimeBonus;	// タイムボーナス
			public int comboBonus;		// コンボボーナス
			public long totalScore;		// トータルスコア
		}
		
	}
}
