/*
 * Stores enemy attack master rows, each linking an attack id to an enemy skill id and a weight, in
 * the master_enemy_attack table of the SQLite file. Set rebuilds the table, GetAll returns every
 * row keyed by enemyAttackId, and Get fetches one. All three columns are integers, so unlike the
 * other master models here no value is quoted or escaped.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterEnemyAttackListModel : SingletonMonoBehaviour<MasterEnemyAttackListModel>
	{
		public void Awake ()
		{
			// A second instance removes only this component and keeps its GameObject; the first
			// one survives scene loads.
			if (this != SingletonMonoBehaviour<MasterEnemyAttackListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				// With drop false an existing table and its rows are kept, because the create uses
				// if not exists.
				string drop_sql = "drop table if exists master_enemy_attack";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_enemy_attack(enemy_attack_id int, enemy_skill_id int, weight int, primary key(enemy_attack_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_enemy_attack_objects)
		{
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			// Entries lacking enemy_attack_id are skipped; enemy_skill_id and weight must be
			// present or the indexer throws KeyNotFoundException, and a repeated id replaces the
			// earlier row.
			foreach (object obj in master_enemy_attack_objects.Values) {
				Dictionary<string, object> enemy_attack_masetr_dict = (Dictionary<string, object>)obj;
				if (enemy_attack_masetr_dict.ContainsKey ("enemy_attack_id")) {
					string insert_sql = "insert or replace into master_enemy_attack (enemy_attack_id, enemy_skill_id, weight) values(" +
						enemy_attack_masetr_dict ["enemy_attack_id"] + ", " +
						enemy_attack_masetr_dict ["enemy_skill_id"] + ", " +
						enemy_attack_masetr_dict ["weight"] + ")";
					sqliteDb.ExecuteNonQuery (insert_sql);
				}
			}
		}

		public struct MasterEnemyAttackModel
		{
			public int enemyAttackId;
			public int enemySkillId;
			public int weight;
		}

		public Dictionary<int, MasterEnemyAttackModel> GetAll ()
		{
			Dictionary<int, MasterEnemyAttackModel> master_enemy_attack_list = new Dictionary<int, MasterEnemyAttackModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_enemy_attack";
			DataTable table = sqliteDb.ExecuteQuery (sql);

			foreach (DataRow row in table.Rows) {
				MasterEnemyAttackModel master_enemy_attack;
				master_enemy_attack = new MasterEnemyAttackModel ();
				// Keyed by enemyAttackId, which the primary key keeps unique, so Add cannot
				// collide; non-integer text makes int.Parse throw.
				master_enemy_attack.enemyAttackId = int.Parse (row ["enemy_attack_id"].ToString ());
				master_enemy_attack.enemySkillId = int.Parse (row ["enemy_skill_id"].ToString ());
				master_enemy_attack.weight = int.Parse (row ["weight"].ToString ());
				master_enemy_attack_list.Add (master_enemy_attack.enemyAttackId, master_enemy_attack);
			}

			return master_enemy_attack_list;
		}

		public MasterEnemyAttackModel Get (int enemy_attack_id)
		{
			MasterEnemyAttackModel master_enemy_attack;
			// No matching row leaves every field 0.
			master_enemy_attack = new MasterEnemyAttackModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_enemy_attack where enemy_attack_id = " + enemy_attack_id.ToString ();
			DataTable table = sqliteDb.ExecuteQuery (sql);
			foreach (DataRow row in table.Rows) {
				master_enemy_attack.enemyAttackId = int.Parse (row ["enemy_attack_id"].ToString ());
				master_enemy_attack.enemySkillId = int.Parse (row ["enemy_skill_id"].ToString ());
				master_enemy_attack.weight = int.Parse (row ["weight"].ToString ());
			}

			return master_enemy_attack;
		}
	}
}
