using UnityEngine;
using System;
using System.Collections.Generic;

namespace Garveto
{
	/// <summary>
	/// The player's own status (id, name, rank, stamina, currencies, team, tutorial progress) in the
	/// single-row table user_map.
	/// </summary>
	public class UserMapModel : SingletonMonoBehaviour<UserMapModel>
	{
		/// <summary>
		/// Values of MapModel.tutorialProgress once a tutorial part is finished. src does not show
		/// them; they are taken from the callers: progress 2 is the map step after part 1 (StateMap's
		/// ST_FIRST_02, MapCharacter) and 5 the map step after part 4 (StateGod, StateHeader), the two
		/// steps where StateMap and StateHome skip the GPS prompt.
		/// </summary>
		public static class TutorialProgress {
			public const int Finish1 = 2;
			public const int Finish4 = 5;
		}

		// チュートリアル完了ダイアログを出すか(StateGodで立て、Home/Mapで下ろす)
		public bool TutorialFinishFlag = false;

		// デッキ編成中のコピー(userIdが0なら読み直す)
		public MapModel userMapTmpDeckModel;

		// Copy of the row kept by Get; Set and CreateTable make the next Get read the table again.
		private MapModel userMapModel;
		private bool isLoaded = false;

		public void Awake() {
			if (this != SingletonMonoBehaviour<UserMapModel>.Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// drop = false only makes sure the table exists and keeps the user; drop = true is the debug
		/// wipe of the title screen (and what Set uses to replace the row).
		/// </summary>
		public void CreateTable(bool drop = true) {
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				var queryDrop = "drop table if exists user_map";
				db.ExecuteQuery(queryDrop);
			}
			var query = "create table if not exists user_map("+
				"user_id int, "+
				"name text, "+
				"rank int, "+
				"now_exp int, "+
				"need_exp int, "+
				"last_stamina int, "+
				"stamina_updated_at int, "+
				"crystal int, "+
				"crystal_free int, "+
				"point int, "+
				"marker int, "+
				"deck_id int, "+
				"character_capacity int, "+
				"login_bonus_day int, "+
				"login_bonus_flag int, "+
				"tutorial_progress int, "+
				"transfer_code text, "+
				"transfer_version int, primary key(user_id))";
			db.ExecuteQuery(query);
			isLoaded = false;
		}

		// データセット(json["user_map"]は1件のオブジェクト)
		public void Set(object user_map_object) {
			this.CreateTable();
			var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");

			Dictionary<string, object> user_map_dict = (Dictionary<string, object>) user_map_object;

			// Only user_id is checked; the other keys must be present or the indexer throws.
			if (user_map_dict.ContainsKey("user_id")) {
				var query = "insert or replace into user_map ("+
					"user_id, "+
					"name, "+
					"rank, "+
					"now_exp, "+
					"need_exp, "+
					"last_stamina, "+
					"stamina_updated_at, "+
					"crystal, "+
					"crystal_free, "+
					"point, "+
					"marker, "+
					"deck_id, "+
					"character_capacity, "+
					"login_bonus_day, "+
					"login_bonus_flag, "+
					"tutorial_progress, "+
					"transfer_code, "+
					"transfer_version"+
					") values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
				db.ExecuteNonQuery(query,
					long.Parse(user_map_dict["user_id"].ToString()),
					user_map_dict["name"],
					int.Parse(user_map_dict["rank"].ToString()),
					int.Parse(user_map_dict["now_exp"].ToString()),
					int.Parse(user_map_dict["need_exp"].ToString()),
					int.Parse(user_map_dict["last_stamina"].ToString()),
					long.Parse(user_map_dict["stamina_updated_at"].ToString()),
					int.Parse(user_map_dict["crystal"].ToString()),
					int.Parse(user_map_dict["crystal_free"].ToString()),
					int.Parse(user_map_dict["point"].ToString()),
					int.Parse(user_map_dict["marker"].ToString()),
					int.Parse(user_map_dict["deck_id"].ToString()),
					int.Parse(user_map_dict["character_capacity"].ToString()),
					int.Parse(user_map_dict["login_bonus_day"].ToString()),
					bool.Parse(user_map_dict["login_bonus_flag"].ToString()) ? 1 : 0,
					int.Parse(user_map_dict["tutorial_progress"].ToString()),
					user_map_dict["transfer_code"],
					int.Parse(user_map_dict["transfer_version"].ToString()));
			}
			// The header keeps the row it read last (its stamina is what the quest screens check), so
			// a new row refreshes it.
			if (SingletonMonoBehaviour<StateHeader>.Instance != null) {
				SingletonMonoBehaviour<StateHeader>.Instance.UpdateByUserMap();
			}
		}

		/// <summary>
		/// The player's row; with no user yet every number is 0 (userId 0 marks a new player). The
		/// row is read from the table the first time and after Set/CreateTable, and otherwise
		/// handed out from memory (the screens read it every frame); reload = true always reads the
		/// table, as the request form does for the user id and transfer version it sends.
		/// </summary>
		public MapModel Get(bool reload = false) {
			if (reload || !isLoaded) {
				var model = new MapModel();
				var db = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
				var query = "select * from user_map";
				var dataTable = db.ExecuteQuery(query);
				foreach (DataRow row in dataTable.Rows) {
					model.userId=long.Parse(row["user_id"].ToString());
					model.name=row["name"] as string;
					model.rank=int.Parse(row["rank"].ToString());
					model.nowExp=int.Parse(row["now_exp"].ToString());
					model.needExp=int.Parse(row["need_exp"].ToString());
					model.lastStamina=int.Parse(row["last_stamina"].ToString());
					model.staminaUpdatedAt=long.Parse(row["stamina_updated_at"].ToString());
					model.crystal=int.Parse(row["crystal"].ToString());
					model.crystalFree=int.Parse(row["crystal_free"].ToString());
					model.point=int.Parse(row["point"].ToString());
					model.marker=int.Parse(row["marker"].ToString());
					model.deckId=int.Parse(row["deck_id"].ToString());
					model.characterCapacity=int.Parse(row["character_capacity"].ToString());
					model.loginBonusDay=int.Parse(row["login_bonus_day"].ToString());
					model.loginBonusFlag=Convert.ToBoolean(int.Parse(row["login_bonus_flag"].ToString()));
					model.tutorialProgress=int.Parse(row["tutorial_progress"].ToString());
					model.transferCode=row["transfer_code"] as string;
					model.transferVersion=int.Parse(row["transfer_version"].ToString());
				}
				userMapModel = model;
				isLoaded = true;
			}
			return userMapModel;
		}

		// リクエストに付けるユーザーID(暗号化済み)
		public string GetUserIdRJ256() {
			return SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(this.Get(true).userId.ToString());
		}

		// デッキ編成用のコピーを取得(StateCharacterMenuがuserIdを0にしてから入るので、そこで読み直す)
		public MapModel GetTmpForDeck() {
			if (userMapTmpDeckModel.userId == 0) {
				userMapTmpDeckModel = this.Get();
			}
			return userMapTmpDeckModel;
		}

		// デッキ編成用のコピーを保存(選んだチームが一覧から戻っても残る)
		public void SetTmpForDeck(MapModel map_model) {
			userMapTmpDeckModel = map_model;
		}

		public struct MapModel {
			public long userId;				// ユーザーID
			public string name;				// 名前
			public int rank;				// ランク
			public int nowExp;				// 現在の経験値
			public int needExp;				// 次のランクまでの経験値
			public int lastStamina;			// 最後に更新したスタミナ
			public long staminaUpdatedAt;	// スタミナ更新日時
			public int crystal;				// クリスタル(有料)
			public int crystalFree;			// クリスタル(無料)
			public int point;				// マイル
			public int marker;				// マーカー
			public int deckId;				// 選択中のチーム
			public int characterCapacity;	// キャラ所持上限
			public int loginBonusDay;		// ログインボーナス日数
			public bool loginBonusFlag;		// ログインボーナスあり
			public int tutorialProgress;	// チュートリアル進行度(0で完了)
			public string transferCode;		// 引き継ぎコード
			public int transferVersion;		// 引き継ぎバージョン
		}
	}
}
