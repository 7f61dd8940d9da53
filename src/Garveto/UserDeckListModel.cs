/*
 * Keeps the player's decks, each a deck id with four stock ids, in the local SQLite table
 * user_deck, and mirrors that table in a static dictionary that can be edited in memory. Set
 * rebuilds the table from parsed objects and then reloads the dictionary through SetTmpAll.
 * GetTmp, GetTmpAll and SetTmp use only that dictionary, so Set or SetTmpAll must run before them.
 * Awake keeps a single instance alive across scene loads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;


namespace Garveto
{
    public class UserDeckListModel : SingletonMonoBehaviour<UserDeckListModel> {

        /// <summary>
        /// Keyed by deck id and shared by all instances. It is null until SetTmpAll runs.
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, UserDeckModel> tmpUserDeckListModel;

        /// <summary>
        /// A value type, so any copy read from the dictionary must be stored back before an edit
        /// takes effect.
        /// </summary>
        public struct UserDeckModel{
          public int deckId;
          public int stockId1;
          public int stockId2;
          public int stockId3;
          public int stockId4;
        }

        public bool resetFlag = true;

        public void Awake()
        {
          // When a second instance is created, that instance's component is removed and the first
          // instance survives.
          if (this != Instance) {
              Destroy (this);
              return;
          }
          DontDestroyOnLoad (this.gameObject);
        }

        /// <summary>
        /// Every call drops all existing rows, so a caller that reaches this through Set replaces
        /// the whole deck list.
        /// </summary>
        public void CreateTable() {
          SqliteDatabase sqlDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
          // テーブルを削除し、作成し直す
          string query8 = "drop table if exists user_deck";
          sqlDB.ExecuteQuery(query8);
          string query7 = "create table if not exists user_deck(deck_id int, stock_id1 int, stock_id2 int, stock_id3 int, stock_id4 int, primary key(deck_id))";
          sqlDB.ExecuteQuery(query7);
        }

        /// <summary>
        /// Turns a boxed number from parsed JSON into invariant integer text. For example, 12.0
        /// gives "12", 2.5 rounds to "2", null gives "0", and non-numeric text throws
        /// FormatException.
        /// </summary>
        private static string ToSqlInt(object value) {
          return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public void Set(Dictionary<string, object> user_deck_objects) {
          CreateTable ();
          SqliteDatabase sqlDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
          // The keys of the outer dictionary are ignored and only the values are read. Each value
          // must be a Dictionary<string, object>, or the cast throws.
          foreach (var user_deck_object in user_deck_objects.Values) {
              Dictionary<string, object> json = (Dictionary<string, object>)user_deck_object;
              // Entries without deck_id are skipped. Entries that have deck_id must also have all
              // four stock keys, or the indexer throws KeyNotFoundException.
              if (json.ContainsKey("deck_id")) {
                  // Because deck_id is the primary key, a later entry with the same deck_id
                  // overwrites an earlier one.
                  string query = "insert or replace into user_deck (deck_id, stock_id1, stock_id2, stock_id3, stock_id4) values (" +
                      ToSqlInt(json["deck_id"]) + ", " +
                      ToSqlInt(json["stock_id1"]) + ", " +
                      ToSqlInt(json["stock_id2"]) + ", " +
                      ToSqlInt(json["stock_id3"]) + ", " +
                      ToSqlInt(json["stock_id4"]) + ")";
                  sqlDB.ExecuteNonQuery(query);
              }
          }
          // Reloads the in-memory copy so that it matches the rebuilt table.
          SetTmpAll ();
        }

        public Dictionary<int, UserDeckModel> GetAll(){
          Dictionary<int, UserDeckModel> user_decks = new Dictionary<int, UserDeckModel>();

          SqliteDatabase sqlDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
          string query = "select * from user_deck";
          DataTable table = sqlDB.ExecuteQuery(query);
          foreach (DataRow row in table.Rows) {
            UserDeckModel user_deck = new UserDeckModel();
            user_deck.deckId = int.Parse(row["deck_id"].ToString());
            user_deck.stockId1 = int.Parse(row["stock_id1"].ToString());
            user_deck.stockId2 = int.Parse(row["stock_id2"].ToString());
            user_deck.stockId3 = int.Parse(row["stock_id3"].ToString());
            user_deck.stockId4 = int.Parse(row["stock_id4"].ToString());
            // Add would throw on a repeated id, but the primary key keeps deck_id unique.
            user_decks.Add(user_deck.deckId, user_deck);
          }
          return user_decks;
        }

        /// <summary>
        /// Returns an all-zero struct with deckId 0 when no row matches.
        /// </summary>
        public UserDeckModel Get(int deck_id){
          UserDeckModel user_deck = new UserDeckModel();

          SqliteDatabase sqlDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
          string query = "select * from user_deck where deck_id = " + deck_id;
          DataTable table = sqlDB.ExecuteQuery(query);
          foreach (DataRow row in table.Rows) {
            user_deck.deckId = int.Parse(row["deck_id"].ToString());
            user_deck.stockId1 = int.Parse(row["stock_id1"].ToString());
            user_deck.stockId2 = int.Parse(row["stock_id2"].ToString());
            user_deck.stockId3 = int.Parse(row["stock_id3"].ToString());
            user_deck.stockId4 = int.Parse(row["stock_id4"].ToString());
          }
          return user_deck;
        }

        public UserDeckModel GetTmp(int deck_id){
          // Throws KeyNotFoundException for an unknown deck id.
          return tmpUserDeckListModel[deck_id];
        }


        public Dictionary<int, UserDeckModel> GetTmpAll(){
          // Returns the shared dictionary itself, so changes made by the caller alter the cache.
          return tmpUserDeckListModel;
        }

        public void SetTmp(int deck_id, int order, int stock_id){
          UserDeckModel user_deck = tmpUserDeckListModel[deck_id];
          // An order outside 1 to 4 changes nothing, although the unchanged copy is still written
          // back.
          if (order == 1) {user_deck.stockId1 = stock_id;}
          else if (order == 2) {user_deck.stockId2 = stock_id;}
          else if (order == 3) {user_deck.stockId3 = stock_id;}
          else if (order == 4) {user_deck.stockId4 = stock_id;}
          // Needed because user_deck is a copy of the struct.
          tmpUserDeckListModel[deck_id] = user_deck;
        }

        public void SetTmpAll(){
          tmpUserDeckListModel = GetAll();
        }
    }
}
