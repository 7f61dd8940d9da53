using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Garveto;

namespace Garveto
{
    /// <summary>
    /// Holds the database setup helpers; only the first instance stays, because Awake destroys any
    /// other copy of this component.
    /// </summary>
    public class Database : SingletonMonoBehaviour<Database>
    {
        // 大量のレコードを一度に扱わなくてはならない場合は、下記の最大件数づつ処理する
        public const int MULTI_SET_MAX = 500;

        // Mono.Data.Sqlite binds the ? values of one statement in time that grows with the square of
        // their number (a statement with hundreds of them takes seconds), so MultiInsert writes this
        // many rows per statement; the widest table (master_quest, 17 columns) gives 170 values.
        // The user models' distinct inserts were written with statements of 10 rows.
        private const int MULTI_INSERT_ROWS = 10;

        // SQLite's old default limit of ? values in one statement.
        private const int MULTI_INSERT_MAX_VALUES = 999;

        public void Awake()
        {
            // A second instance in the scene removes only this component and leaves its game
            // object in place.
            if (this != SingletonMonoBehaviour<Database>.Instance) {
                Destroy(this);
            }
        }

        // Use this for initialization
        void Start () {

        }
	
        // Update is called once per frame
        void Update () {

        }

        public void DBCopy()
        {
            // The "/db" folder is created when it does not exist yet.
            if (!Directory.Exists (Application.persistentDataPath + "/db")) {
                Directory.CreateDirectory (Application.persistentDataPath + "/db");
            }

            // User tables are created only when the database file does not exist yet, so an
            // existing file keeps its user data untouched.
            if (!File.Exists (SingletonMonoBehaviour<GameController>.Instance.DB_PATH)) {
                // File.Create returns an open stream, which is disposed at once so the file is
                // closed before the tables below are created.
                File.Create (SingletonMonoBehaviour<GameController>.Instance.DB_PATH).Dispose ();

                SingletonMonoBehaviour<QuestGodListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserCharacterListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserCharacterHistoryListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserDeckListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserGodListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserGodHistoryListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserMapModel>.Instance.CreateTable (false);
                SingletonMonoBehaviour<UserMissionListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserPresentListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserQuestListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserQuestStockModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserRankingListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserSearchListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserSearchTicketListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserTitleListModel>.Instance.CreateTable ();
                SingletonMonoBehaviour<UserTravelListModel>.Instance.CreateTable ();
            }

            // Master tables are set up on every call, whether the file is new or not; each is
            // passed false.
            SingletonMonoBehaviour<MasterAreaListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterCharacterListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterComboChallengeRewardListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterConstantsListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterEnemyListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterEnemyAttackListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterEnemySkillListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterGrowthListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterItemListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterLocationListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterLoginBonusListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterMissionListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterPointShopListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterPrefecturesListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterQuestListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterRankingListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterRankingRewardPointListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterRankingRewardRankingListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterSearchListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterShopListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterSkillListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterTitleListModel>.Instance.CreateTable (false);
            SingletonMonoBehaviour<MasterTravelListModel>.Instance.CreateTable (false);
            // These three user tables are created again on every call, so an install whose file
            // predates them still gets them; on a new file they are created twice, and CreateTable
            // must allow that.
            SingletonMonoBehaviour<UserSearchListModel>.Instance.CreateTable ();
            SingletonMonoBehaviour<UserTravelListModel>.Instance.CreateTable ();
            SingletonMonoBehaviour<UserMissionListModel>.Instance.CreateTable ();
        }

        /// <summary>
        /// Returns true only when sqlite_master reports exactly one table with this name; a null
        /// name is looked up as the empty name.
        /// </summary>
        public bool IsExistTable(SqliteDatabase sql_DB, string table_name)
        {
            // Single quotes are doubled so that a name such as o'k still gives a valid SQL string
            // literal.
            string safe_name = (table_name ?? string.Empty).Replace ("'", "''");
            string sql = "select count(*) from sqlite_master where type='table' and name='" + safe_name + "'";
            DataTable dt = sql_DB.ExecuteQuery (sql);

            // count(*) always yields one row, so this reads Rows[0] without checking the row
            // count.
            if (dt.Rows [0] == null) {
                return false;
            }
            if (dt.Rows [0] ["count(*)"] == null) {
                return false;
            }
            // The count is compared as text, so only the string "1" counts as present.
            if (dt.Rows [0] ["count(*)"].ToString () != "1") {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Comma separated ids as the master data store them; empty pieces are skipped, a 0 is kept.
        /// </summary>
        public static List<int> ParseIds(string ids_text)
        {
            List<int> ids_list = new List<int> ();
            foreach (string id in ids_text.Split (',')) {
                if (id != string.Empty) {
                    ids_list.Add (int.Parse (id));
                }
            }
            return ids_list;
        }

        /// <summary>
        /// Inserts the rows in order, MULTI_INSERT_ROWS a statement (fewer when a row is so wide that
        /// they would pass 999 values): insert_sql + "select " + row_sql + " union all select " +
        /// row_sql ..., with each row's values bound to the ? of its row_sql, so with "insert or
        /// replace" a repeated key keeps the last row. With distinct, the rows of one statement are
        /// joined by " union select " instead, which drops repeated rows and writes the rest of that
        /// statement sorted by their values. No rows, no statement.
        /// </summary>
        public static void MultiInsert(SqliteDatabase sql_DB, string insert_sql, string row_sql, List<object[]> rows, bool distinct = false)
        {
            int start = 0;
            while (start < rows.Count) {
                int rows_per_insert = Math.Min (MULTI_INSERT_ROWS, MULTI_INSERT_MAX_VALUES / Math.Max (1, rows [start].Length));
                int end = Math.Min (rows.Count, start + Math.Max (1, rows_per_insert));
                string sql = insert_sql;
                List<object> args = new List<object> ();
                for (int i = start; i < end; i++) {
                    sql += (i == start ? "select " : (distinct ? " union select " : " union all select ")) + row_sql;
                    args.AddRange (rows [i]);
                }
                sql_DB.ExecuteNonQuery (sql, args.ToArray ());
                start = end;
            }
        }

    }
}
