using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class MasterQuestListModel : SingletonMonoBehaviour<MasterQuestListModel>
	{
		// The quest being played and what its end reply said; set by the quest screens.
		public bool IsSubspecies;
		public bool IsWatchedAd;
		public bool FirstClear;
		public bool DayFirstClear;
		public bool RankUp;
		public long HiScore;
		public int StockScore;
		public int StockRank;
		public int StockExp;

		private MasterQuestModel stockMasterQuestModel;

		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterQuestListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		/// <summary>
		/// The seven time zone and weather flags are stored as 0 or 1; enemy_object holds the
		/// enemies as text, see JoinEnemyObject.
		/// </summary>
		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_quest";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_quest(" +
				"quest_id int, " +
				"name text, " +
				"difficulty int, " +
				"stamina int, " +
				"character_exp int, " +
				"first_clear_item_id int, " +
				"god_reward_second int, " +
				"open_at int, " +
				"close_at int, " +
				"time_zone_morning int, " +
				"time_zone_evening int, " +
				"time_zone_night int, " +
				"weather_sunny int, " +
				"weather_cloudy int, " +
				"weather_rainy int, " +
				"weather_snowy int, " +
				"enemy_object text, " +
				"primary key(quest_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void MultiSet (Dictionary<string, object> master_quest_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			List<object[]> rows = new List<object[]> ();
			foreach (object obj in master_quest_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				// Entries without quest_id are skipped; any other missing key throws
				// KeyNotFoundException. A repeated quest_id keeps the last row written.
				if (dict.ContainsKey ("quest_id")) {
					// The order here must match the column list of the insert below.
					rows.Add (new object[] {
						ToInteger (dict ["quest_id"]),
						Convert.ToString (dict ["name"]),
						ToInteger (dict ["difficulty"]),
						ToInteger (dict ["stamina"]),
						ToInteger (dict ["character_exp"]),
						ToInteger (dict ["first_clear_item_id"]),
						ToInteger (dict ["god_reward_second"]),
						ToInteger (dict ["open_at"]),
						ToInteger (dict ["close_at"]),
						ToInteger (dict ["time_zone_morning"]),
						ToInteger (dict ["time_zone_evening"]),
						ToInteger (dict ["time_zone_night"]),
						ToInteger (dict ["weather_sunny"]),
						ToInteger (dict ["weather_cloudy"]),
						ToInteger (dict ["weather_rainy"]),
						ToInteger (dict ["weather_snowy"]),
						JoinEnemyObject ((Dictionary<string, object>)dict ["enemy_object"])
					});
				}
			}
			string insert_sql = "insert or replace into master_quest (" +
				"quest_id, name, difficulty, stamina, character_exp, first_clear_item_id, god_reward_second, open_at, close_at, " +
				"time_zone_morning, time_zone_evening, time_zone_night, weather_sunny, weather_cloudy, weather_rainy, weather_snowy, " +
				"enemy_object) ";
			Database.MultiInsert (sqliteDb, insert_sql, "?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?", rows);
		}

		/// <summary>
		/// Numbers and bools (true gives 1) alike; a value that is neither throws.
		/// </summary>
		private static long ToInteger (object value)
		{
			return Convert.ToInt64 (value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// enemy_object is an object keyed by id whose entries have enemy_id, enemy_order and
		/// enemy_position; it is stored as "enemy_id:enemy_order:enemy_position" pieces joined by
		/// commas, e.g. "11:1:1,12:1:2,13:2:1", in the order received.
		/// </summary>
		private static string JoinEnemyObject (Dictionary<string, object> enemy_objects)
		{
			List<string> pieces = new List<string> ();
			foreach (object obj in enemy_objects.Values) {
				Dictionary<string, object> enemy_dict = (Dictionary<string, object>)obj;
				pieces.Add (ToInteger (enemy_dict ["enemy_id"]) + ":" + ToInteger (enemy_dict ["enemy_order"]) + ":" + ToInteger (enemy_dict ["enemy_position"]));
			}
			return string.Join (",", pieces.ToArray ());
		}

		/// <summary>
		/// Reverses JoinEnemyObject; empty pieces are skipped, so an empty string gives an empty
		/// list.
		/// </summary>
		private static List<EnemyObject> ParseEnemyObject (string enemy_object)
		{
			List<EnemyObject> enemy_object_list = new List<EnemyObject> ();
			foreach (string piece in enemy_object.Split (',')) {
				if (piece != string.Empty) {
					string[] values = piece.Split (':');
					EnemyObject enemy = new EnemyObject ();
					enemy.enemyId = int.Parse (values [0]);
					enemy.enemyOrder = int.Parse (values [1]);
					enemy.enemyPosition = int.Parse (values [2]);
					enemy_object_list.Add (enemy);
				}
			}
			return enemy_object_list;
		}

		public struct MasterQuestModel
		{
			public int questId;
			public string name;
			public int difficulty;
			public int stamina;
			public int characterExp;
			public int firstClearItemId;
			public int godRewardSecond;
			/// <summary>
			/// With closeAt 0 the quest has no schedule, and openAt is not used.
			/// </summary>
			public long openAt;
			public long closeAt;
			public bool timeZoneMorning;
			public bool timeZoneEvening;
			public bool timeZoneNight;
			public bool weatherSunny;
			public bool weatherCloudy;
			public bool weatherRainy;
			public bool weatherSnowy;
			public List<EnemyObject> enemyObject;
		}

		/// <summary>
		/// One enemy of the quest: enemyOrder is the battle (1 first), enemyPosition its place on
		/// screen (1 to 3).
		/// </summary>
		public struct EnemyObject
		{
			public int enemyId;
			public int enemyOrder;
			public int enemyPosition;
		}

		/// <summary>
		/// An unknown id returns a model with questId 0, a null name and a null enemyObject.
		/// </summary>
		public MasterQuestModel Get (int quest_id)
		{
			MasterQuestModel master_quest = new MasterQuestModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_quest where quest_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, quest_id);
			foreach (DataRow row in table.Rows) {
				master_quest.questId = int.Parse (row ["quest_id"].ToString ());
				master_quest.name = row ["name"].ToString ();
				master_quest.difficulty = int.Parse (row ["difficulty"].ToString ());
				master_quest.stamina = int.Parse (row ["stamina"].ToString ());
				master_quest.characterExp = int.Parse (row ["character_exp"].ToString ());
				master_quest.firstClearItemId = int.Parse (row ["first_clear_item_id"].ToString ());
				master_quest.godRewardSecond = int.Parse (row ["god_reward_second"].ToString ());
				master_quest.openAt = long.Parse (row ["open_at"].ToString ());
				master_quest.closeAt = long.Parse (row ["close_at"].ToString ());
				master_quest.timeZoneMorning = Convert.ToBoolean (int.Parse (row ["time_zone_morning"].ToString ()));
				master_quest.timeZoneEvening = Convert.ToBoolean (int.Parse (row ["time_zone_evening"].ToString ()));
				master_quest.timeZoneNight = Convert.ToBoolean (int.Parse (row ["time_zone_night"].ToString ()));
				master_quest.weatherSunny = Convert.ToBoolean (int.Parse (row ["weather_sunny"].ToString ()));
				master_quest.weatherCloudy = Convert.ToBoolean (int.Parse (row ["weather_cloudy"].ToString ()));
				master_quest.weatherRainy = Convert.ToBoolean (int.Parse (row ["weather_rainy"].ToString ()));
				master_quest.weatherSnowy = Convert.ToBoolean (int.Parse (row ["weather_snowy"].ToString ()));
				master_quest.enemyObject = ParseEnemyObject (row ["enemy_object"].ToString ());
			}

			return master_quest;
		}

		/// <summary>
		/// Returns the quest kept by the last SetStock, or a default model before any.
		/// </summary>
		public MasterQuestModel GetStock ()
		{
			return stockMasterQuestModel;
		}

		/// <summary>
		/// Keeps a copy of the quest's row; an unknown id keeps a default model, whose questId is 0.
		/// </summary>
		public void SetStock (int quest_id)
		{
			stockMasterQuestModel = Get (quest_id);
		}

		/// <summary>
		/// The quest's last character: the enemy of the highest enemyOrder (the boss battle),
		/// at the lowest position when that battle has several; 0 when the quest has no enemies.
		/// </summary>
		public int GetBossCharacterId (MasterQuestModel master_quest_model)
		{
			if (master_quest_model.enemyObject == null) {
				return 0;
			}
			bool found = false;
			EnemyObject boss = new EnemyObject ();
			foreach (EnemyObject enemy in master_quest_model.enemyObject) {
				if (!found || boss.enemyOrder < enemy.enemyOrder ||
					(boss.enemyOrder == enemy.enemyOrder && enemy.enemyPosition < boss.enemyPosition)) {
					boss = enemy;
					found = true;
				}
			}
			if (!found) {
				return 0;
			}
			return SingletonMonoBehaviour<MasterEnemyListModel>.Instance.Get (boss.enemyId).characterId;
		}

		/// <summary>
		/// Whether the quest's character is out now: inside the quest's schedule (when it has one),
		/// in a time zone the quest allows, and in a weather it allows. A weather id other than 1
		/// to 4 (none received) does not hold the quest back.
		/// </summary>
		public bool checkQuestCondition (MasterQuestModel master_quest_model)
		{
			long now = TimeUtil.GetUnixTimeNow ();
			if (master_quest_model.closeAt != 0 && (now < master_quest_model.openAt || master_quest_model.closeAt < now)) {
				return false;
			}

			switch (TimeUtil.GetTimeZone ()) {
			case TimeUtil.TimeZoneType.Morning:
				if (!master_quest_model.timeZoneMorning) {
					return false;
				}
				break;
			case TimeUtil.TimeZoneType.Evening:
				if (!master_quest_model.timeZoneEvening) {
					return false;
				}
				break;
			case TimeUtil.TimeZoneType.Night:
				if (!master_quest_model.timeZoneNight) {
					return false;
				}
				break;
			}

			// Ids as StateHeader.SetWeather shows them: 1 sunny, 2 cloudy, 3 rainy, 4 snowy.
			switch (SingletonMonoBehaviour<GameController>.Instance.weatherId) {
			case 1:
				return master_quest_model.weatherSunny;
			case 2:
				return master_quest_model.weatherCloudy;
			case 3:
				return master_quest_model.weatherRainy;
			case 4:
				return master_quest_model.weatherSnowy;
			}
			return true;
		}
	}
}
