/*
 * Stores one record holder per location and quest in a local SQLite table and reads it back as
 * QuestGodModel values. Set rebuilds the table from a server-style dictionary, and GetAll and Get
 * read rows from it, so the table only exists once CreateTable or Set has run. Each method opens
 * its own SqliteDatabase on the same file path. Location 0 with quest 0 never touches the
 * database; Get returns the fixed tutorial record for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class QuestGodListModel : SingletonMonoBehaviour<QuestGodListModel>
	{
		/// <summary>
		/// One row of quest_god; isGot maps the integer is_got column, and userId and lastUpdatedAt
		/// are read as 64-bit values.
		/// </summary>
		public struct QuestGodModel{
			public int locationId;
			public int questId;
			public long userId;
			public string name;
			public int totalScore;
			public int characterId1;
			public int characterId2;
			public int characterId3;
			public int characterId4;
			public bool isGot;
			public long lastUpdatedAt;
		}

		public void Awake ()
		{
			// Only the first instance survives; a later copy removes this component, not its
			// GameObject.
			if (this != SingletonMonoBehaviour<QuestGodListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// Dropping first means every call wipes all stored rows before recreating the schema,
		/// whose primary key allows one row per location and quest pair.
		/// </summary>
		public void CreateTable()
		{
			SqliteDatabase db = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string dropSql = "drop table if exists quest_god";
			db.ExecuteQuery (dropSql);
			string sql = "create table if not exists quest_god (location_id int, quest_id int, user_id text, name text, total_score int, character_id1 int, character_id2 int, character_id3 int, character_id4 int, is_got int, last_updated_at text, primary key(location_id, quest_id))";
			db.ExecuteQuery (sql);
		}

		/// <summary>
		/// The outer dictionary's keys are ignored; only its values, each a field dictionary, are
		/// written.
		/// </summary>
		public void Set(Dictionary<string, object> quest_god_objects)
		{
			// Recreating the table here makes the stored rows exactly the ones in this call, with
			// nothing kept from earlier calls.
			CreateTable ();
			SqliteDatabase db = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");;

			foreach ( object value in quest_god_objects.Values) {
				Dictionary<string, object> quest_god_object = (Dictionary<string, object>) value;
				// Entries lacking either key are skipped, but any other missing field throws
				// KeyNotFoundException from the indexer and stops the loop.
				if (quest_god_object.ContainsKey ("location_id") && quest_god_object.ContainsKey ("quest_id")) {
					// Insert or replace lets a later entry with the same location and quest
					// overwrite an earlier one. In the name, each embedded double quote is
					// doubled, so a"b is written as "a""b".
					string sql = "insert or replace into quest_god (location_id, quest_id, user_id, name, total_score, character_id1, character_id2, character_id3, character_id4, is_got, last_updated_at) " +
					             "values(" +
					             SqlInteger (quest_god_object ["location_id"]) + ", " +
					             SqlInteger (quest_god_object ["quest_id"]) + ", " +
					             SqlInteger (quest_god_object ["user_id"]) + ", " +
					             "\"" + Convert.ToString (quest_god_object ["name"]).Replace ("\"", "\"\"") + "\", " +
					             SqlInteger (quest_god_object ["total_score"]) + ", " +
					             SqlInteger (quest_god_object ["character_id1"]) + ", " +
					             SqlInteger (quest_god_object ["character_id2"]) + ", " +
					             SqlInteger (quest_god_object ["character_id3"]) + ", " +
					             SqlInteger (quest_god_object ["character_id4"]) + ", " +
					             SqlInteger (quest_god_object ["is_got"]) + ", " +
					             SqlInteger (quest_god_object ["last_updated_at"]) + 
					             ")";
					db.ExecuteNonQuery (sql);
				}
			}
		}

		/// <summary>
		/// Renders a value as an invariant-culture integer literal: the string "42" becomes 42, the
		/// double 3.6 rounds to 4, null becomes 0, and a non-numeric string throws FormatException.
		/// </summary>
		private static string SqlInteger(object value)
		{
			return Convert.ToInt64 (value, CultureInfo.InvariantCulture).ToString (CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Results are keyed by location and quest joined with an underscore, so location 3, quest
		/// 12 gives "3_12". The primary key rules out duplicate keys for Add.
		/// </summary>
		public Dictionary<string, QuestGodModel> GetAll()
		{
			Dictionary<string, QuestGodModel> questGodModels = new Dictionary<string, QuestGodModel> ();
			SqliteDatabase db = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");;
			string sql = "select * from quest_god";

			DataTable dataTable = db.ExecuteQuery (sql);
			foreach (DataRow dataRow in dataTable.Rows) {
				QuestGodModel questGodModel = new QuestGodModel ();
				questGodModel.locationId = int.Parse (dataRow ["location_id"].ToString ());
				questGodModel.questId = int.Parse (dataRow ["quest_id"].ToString ());
				questGodModel.userId = long.Parse (dataRow ["user_id"].ToString ());
				questGodModel.name = dataRow ["name"].ToString ();
				questGodModel.totalScore = int.Parse (dataRow ["total_score"].ToString ());
				questGodModel.characterId1 = int.Parse (dataRow ["character_id1"].ToString ());
				questGodModel.characterId2 = int.Parse (dataRow ["character_id2"].ToString ());
				questGodModel.characterId3 = int.Parse (dataRow ["character_id3"].ToString ());
				questGodModel.characterId4 = int.Parse (dataRow ["character_id4"].ToString ());
				// Any nonzero stored value reads as true.
				questGodModel.isGot = Convert.ToBoolean(int.Parse (dataRow ["is_got"].ToString ()));
				questGodModel.lastUpdatedAt = long.Parse (dataRow ["last_updated_at"].ToString ());
				questGodModels.Add (questGodModel.locationId + "_" + questGodModel.questId, questGodModel);
			}
			return questGodModels;
		}

		/// <summary>
		/// The 0, 0 check runs before any database access.
		/// </summary>
		public QuestGodModel Get(int location_id, int quest_id)
		{
			if (location_id == 0 && quest_id == 0) {
				return GetTutorial ();
			}

			QuestGodModel questGodModel = new QuestGodModel ();

			SqliteDatabase db = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from quest_god where location_id = " + location_id.ToString () + " and " + "quest_id = " + quest_id.ToString ();
			DataTable dataTabel = db.ExecuteQuery (sql);
			// The primary key limits this to at most one row. With no match, the default struct
			// comes back: numbers zero, name null, isGot false.
			foreach (DataRow dataRow in dataTabel.Rows) {
				questGodModel.locationId = int.Parse (dataRow ["location_id"].ToString ());
				questGodModel.questId = int.Parse (dataRow ["quest_id"].ToString ());
				questGodModel.userId = long.Parse (dataRow ["user_id"].ToString ());
				questGodModel.name = dataRow ["name"].ToString ();
				questGodModel.totalScore = int.Parse (dataRow ["total_score"].ToString ());
				questGodModel.characterId1 = int.Parse (dataRow ["character_id1"].ToString ());
				questGodModel.characterId2 = int.Parse (dataRow ["character_id2"].ToString ());
				questGodModel.characterId3 = int.Parse (dataRow ["character_id3"].ToString ());
				questGodModel.characterId4 = int.Parse (dataRow ["character_id4"].ToString ());
				questGodModel.isGot = Convert.ToBoolean(int.Parse (dataRow ["is_got"].ToString ()));
				questGodModel.lastUpdatedAt = long.Parse (dataRow ["last_updated_at"].ToString ());
			}
			return questGodModel;
		}

		public QuestGodModel GetTutorial()
		{
			QuestGodModel questGodModel = new QuestGodModel ();

			questGodModel.locationId = 0;
			questGodModel.questId = 0;
			questGodModel.userId = 0;
			questGodModel.name = "チュートリアルマスター";
			questGodModel.totalScore = 998;
			questGodModel.characterId1 = 17;
			questGodModel.characterId2 = 20;
			questGodModel.characterId3 = 23;
			questGodModel.characterId4 = 26;
			questGodModel.isGot = false;
			// Unlike the other fields, this is taken at call time, so it differs between calls.
			questGodModel.lastUpdatedAt = TimeUtil.GetUnixTimeNow ();

			return questGodModel;
		}
	}
}
