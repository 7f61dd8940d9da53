/*
 * Caches the point shop offers in the local SQLite table master_point_shop and reads them back as
 * MasterPointShopModel values. Set rebuilds the table from a payload of entries, and GetAll lists
 * every offer keyed by id. SetStock and GetStock keep one chosen offer in the singleton across
 * scenes. Every method opens the same database file under Application.persistentDataPath, so the
 * reads see only rows written by an earlier Set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Garveto
{
	public class MasterPointShopListModel : SingletonMonoBehaviour<MasterPointShopListModel>
	{
		private MasterPointShopModel stockMasterPointShopModel;

		public void Awake ()
		{
			// Any instance other than the one Instance returns removes just this component, and
			// its GameObject stays; the kept instance survives scene loads.
			if (this != SingletonMonoBehaviour<MasterPointShopListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		/// <summary>
		/// With drop true, the default, all stored offers are lost and the table is rebuilt empty;
		/// with false an existing table and its rows are kept.
		/// </summary>
		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_point_shop";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_point_shop(point_shop_id int, point_amount int, crystal_amount int, primary key(point_shop_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_point_shop_objects)
		{
			// The default drop means offers absent from this payload do not survive.
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_point_shop_objects.Values) {
				Dictionary<string, object> master_point_shop_dict = (Dictionary<string, object>)obj;
				// Entries without point_shop_id are skipped; a missing point_amount or
				// crystal_amount throws KeyNotFoundException. With the primary key and insert or
				// replace, a repeated id keeps the last entry written.
				if (master_point_shop_dict.ContainsKey ("point_shop_id")) {
					string insert_sql = "insert or replace into master_point_shop (point_shop_id, point_amount, crystal_amount) values(?, ?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						ToInteger (master_point_shop_dict ["point_shop_id"]),
						ToInteger (master_point_shop_dict ["point_amount"]),
						ToInteger (master_point_shop_dict ["crystal_amount"]));
				}
			}
		}

		private static long ToInteger (object value)
		{
			// Uses the invariant culture for numeric strings; null gives 0, and a fractional
			// number such as 12.7 is rounded by Convert to 13.
			return Convert.ToInt64 (value, CultureInfo.InvariantCulture);
		}

		public struct MasterPointShopModel
		{
			public int pointShopId;
			public int pointAmount;
			public int crystalAmount;
		}

		/// <summary>
		/// In ascending id order: StatePoint fills its slots in this order and finds the tapped
		/// offer by the same position.
		/// </summary>
		public Dictionary<int, MasterPointShopModel> GetAll ()
		{
			Dictionary<int, MasterPointShopModel> master_point_shop_list = new Dictionary<int, MasterPointShopModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_point_shop order by point_shop_id asc";
			DataTable table = sqliteDb.ExecuteQuery (sql);
			foreach (DataRow row in table.Rows) {
				MasterPointShopModel master_point_shop = ToModel (row);
				// Add would throw on a repeated id, but the table's primary key keeps ids unique.
				master_point_shop_list.Add (master_point_shop.pointShopId, master_point_shop);
			}

			return master_point_shop_list;
		}

		/// <summary>
		/// Returns the offer kept by the last SetStock, or a default model before any.
		/// </summary>
		public MasterPointShopModel GetStock ()
		{
			return stockMasterPointShopModel;
		}

		/// <summary>
		/// Keeps a copy of the offer's row; an unknown id keeps a default model (all 0).
		/// </summary>
		public void SetStock (int point_shop_id)
		{
			MasterPointShopModel master_point_shop = new MasterPointShopModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_point_shop where point_shop_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, point_shop_id);
			// point_shop_id is the primary key, so at most one row comes back.
			foreach (DataRow row in table.Rows) {
				master_point_shop = ToModel (row);
			}

			stockMasterPointShopModel = master_point_shop;
		}

		private static MasterPointShopModel ToModel (DataRow row)
		{
			MasterPointShopModel master_point_shop = new MasterPointShopModel ();
			// Values are read through their text form; a stored value outside the int range makes
			// int.Parse throw OverflowException.
			master_point_shop.pointShopId = int.Parse (row ["point_shop_id"].ToString ());
			master_point_shop.pointAmount = int.Parse (row ["point_amount"].ToString ());
			master_point_shop.crystalAmount = int.Parse (row ["crystal_amount"].ToString ());
			return master_point_shop;
		}
	}
}
