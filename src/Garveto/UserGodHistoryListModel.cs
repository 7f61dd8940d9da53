/*
 * Stores pairs of location id and quest id in the local SQLite table user_god_history, with each
 * pair kept at most once by the composite primary key. Set and MultiSet both rebuild the table
 * from parsed objects. Set runs one insert per entry, while MultiSet sends up to 500 entries per
 * statement as a chain of SELECT rows joined by UNION. GetAll, Get and GetCount read the table
 * back, and each call opens the database file again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;


namespace Garveto
{
    public class UserGodHistoryListModel : SingletonMonoBehaviour<UserGodHistoryListModel> {

        public struct UserGodHistoryModel{
          public int locationId;
          public int questId;
        }

        public void Awake()
        {
          if (this != Instance) {
              Destroy (this);
              return;
          }
          DontDestroyOnLoad (this.gameObject);
        }

        /// <summary>
        /// Every call empties the history, so Set and MultiSet replace it rather than add to it.
        /// </summary>
        public void CreateTable() {
          SqliteDatabase sqlDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
          // テーブルを削除し、作成し直す
          string query8 = "drop table if exists user_god_history";
          sqlDB.ExecuteQuery(query8);
          string query7 = "create table if not exists user_god_history (location_id int, quest_id int, primary key(location_id, quest_id))";
          sqlDB.ExecuteQuery(query7);
        }

        /// <summary>
        /// Converts a boxed JSON number to invariant integer text. For example, 7.0 gives "7" and
        /// null gives "0".
        /// </summary>
        private static string ToSqlInt(object value) {
          return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public void Set(Dictionary<string, object> user_god_history_objects) {
          CreateTable ();
          SqliteDatabase sqlDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
          foreach (var user_god_history_object in user_god_history_objects.Values) {
              Dictionary<string, object> json = (Dictionary<string, object>)user_god_history_object;
              // Only entries that carry both ids are inserted. Other entries are skipped without
              // error.
              if (json.ContainsKey("location_id") &&
                  json.ContainsKey("quest_id")) {

                  string query = "insert or replace into user_god_history (location_id, quest_id) values(" +
                      ToSqlInt(json["location_id"]) + ", " +
                      ToSqlInt(json["quest_id"]) + ")";
                  sqlDB.ExecuteNonQuery(query);
              }
          }
        }
        /// <summary>
        /// Batches the inserts by position in the input. With 1,201 values there are
        /// CeilToInt(2.402) = 3 pages, covering counts 1–500, 501–1000 and 1001–1201.
        /// </summary>
        public void MultiSet(Dictionary<string, object> user_god_history_objects) {
            CreateTable ();
            SqliteDatabase sqlDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");

            // The 500f divisor forces float division. Integer division would give 2 for 1,201
            // values and drop the last page.
            for(int page=1; page<=Mathf.CeilToInt(user_god_history_objects.Values.Count/500f); page++){
                string query = "insert or replace into user_god_history ";
                bool first = true;
                int count = 0;
                // Every page walks all the values again. count includes entries that are skipped
                // for missing keys, so a page can hold fewer than 500 rows.
                foreach (var user_god_history_object in user_god_history_objects.Values) {
                    count++;
                    if((page-1)*500 < count && count <= page*500){
                        Dictionary<string, object> json = (Dictionary<string, object>)user_god_history_object;
                        if (json.ContainsKey("location_id") &&
                            json.ContainsKey("quest_id")) {
                            if(first){
                                first = false;
                                query += "SELECT ";
                            }else{
                                // UNION also removes repeated pairs within one batch. Pairs
                                // repeated across batches are handled by insert or replace.
                                query += "UNION SELECT ";
                            }
                            // The statement has no column list, so each SELECT fills the columns
                            // in table order: location_id first, then quest_id.
                            query += ToSqlInt(json["location_id"]) + ", " +
                                     ToSqlInt(json["quest_id"]) + " ";
                        }
                    }
                }
                query += ";";
                sqlDB.ExecuteNonQuery(query);
            }
        }

        /// <summary>
        /// Each entry is keyed by the text "location_quest". For example, location 3 with quest 12
        /// gives the key "3_12".
        /// </summary>
        public Dictionary<string, UserGodHistoryModel> GetAll(){
          Dictionary<string, UserGodHistoryModel> user_god_histories = new Dictionary<string, UserGodHistoryModel>();

          SqliteDatabase sqlDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
          string query = "select * from user_god_history";
          DataTable table = sqlDB.ExecuteQuery(query);
          foreach (DataRow row in table.Rows) {
            UserGodHistoryModel user_god_history = new UserGodHistoryModel();
            user_god_history.locationId = int.Parse(row["location_id"].ToString());
            user_god_history.questId = int.Parse(row["quest_id"].ToString());
            user_god_histories.Add(user_god_history.locationId+"_"+user_god_history.questId, user_god_history);
          }
          return user_god_histories;
        }

        /// <summary>
        /// Returns a zeroed struct when the pair is not stored, which looks the same as a stored
        /// pair (0, 0).
        /// </summary>
        public UserGodHistoryModel Get(int location_id, int quest_id){
          UserGodHistoryModel user_god_history = new UserGodHistoryModel();

          SqliteDatabase sqlDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
          string query = "select * from user_god_history where location_id = " + location_id + " and quest_id = " + quest_id;
          DataTable table = sqlDB.ExecuteQuery(query);
          foreach (DataRow row in table.Rows) {
            user_god_history.locationId = int.Parse(row["location_id"].ToString());
            user_god_history.questId = int.Parse(row["quest_id"].ToString());
          }
          return user_god_history;
        }

        public int GetCount(){
          SqliteDatabase sqlDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
          string query = "select count(*) from user_god_history";
          DataTable table = sqlDB.ExecuteQuery(query);
          if (table.Rows[0] == null) {
            return 0;
          }
          // The result column is named after the expression, so "count(*)" is the key used to read
          // it.
          return int.Parse(table.Rows[0]["count(*)"].ToString());
        }
    }
}
