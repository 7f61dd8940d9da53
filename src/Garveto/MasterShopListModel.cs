/*
 * Stores the shop master data (shop_id, amount, cost) in SQLite and reads it back as
 * MasterShopModel values. Set rebuilds the table from decoded server data, GetAll returns every
 * product keyed by shopId, and SetStock loads one product into a field for GetStock, so SetStock
 * has to come before GetStock.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garveto
{
	public class MasterShopListModel : SingletonMonoBehaviour<MasterShopListModel>
	{
		/// <summary>
		/// The product being bought; shopId 0 until SetStock is called.
		/// </summary>
		private MasterShopModel stockMasterShopModel;

		/// <summary>
		/// Only the instance SingletonMonoBehaviour reports is kept, and it survives scene loads,
		/// so the stocked product stays available after a scene change.
		/// </summary>
		public void Awake ()
		{
			if (this != SingletonMonoBehaviour<MasterShopListModel>.Instance) {
				Destroy (this);
				return;
			}
			DontDestroyOnLoad (gameObject);
		}

		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			if (drop) {
				string drop_sql = "drop table if exists master_shop";
				sqliteDb.ExecuteQuery (drop_sql);
			}
			string create_sql = "create table if not exists master_shop(shop_id int, amount int, cost int, primary key(shop_id))";
			sqliteDb.ExecuteQuery (create_sql);
		}

		public void Set (Dictionary<string, object> master_shop_objects)
		{
			// CreateTable with its default drop empties the table, so products absent from the new
			// data are gone.
			CreateTable ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			foreach (object obj in master_shop_objects.Values) {
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				// Entries without shop_id are skipped; a missing amount or cost throws
				// KeyNotFoundException, and a repeated shop_id keeps the later entry.
				if (dict.ContainsKey ("shop_id")) {
					string insert_sql = "insert or replace into master_shop (shop_id, amount, cost) values(?, ?, ?)";
					sqliteDb.ExecuteNonQuery (insert_sql,
						int.Parse (dict ["shop_id"].ToString ()),
						int.Parse (dict ["amount"].ToString ()),
						int.Parse (dict ["cost"].ToString ()));
				}
			}
		}

		/// <summary>
		/// shopId is also the store's product id ("1" to "6").
		/// </summary>
		public struct MasterShopModel
		{
			public int shopId;
			public int amount;
			public int cost;
		}

		/// <summary>
		/// In shop_id order, which is the order of the shop's slots.
		/// </summary>
		public Dictionary<int, MasterShopModel> GetAll ()
		{
			Dictionary<int, MasterShopModel> master_shop_list = new Dictionary<int, MasterShopModel> ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_shop order by shop_id asc";
			DataTable table = sqliteDb.ExecuteQuery (sql);

			foreach (DataRow row in table.Rows) {
				MasterShopModel master_shop = ToModel (row);
				// Add would throw on a repeated key, which the shop_id primary key rules out.
				master_shop_list.Add (master_shop.shopId, master_shop);
			}
			return master_shop_list;
		}

		/// <summary>
		/// An unknown id stocks a model with every field 0.
		/// </summary>
		public void SetStock (int shop_id)
		{
			// Reset first so an unknown id does not leave the previously stocked product.
			stockMasterShopModel = new MasterShopModel ();

			SqliteDatabase sqliteDb = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			string sql = "select * from master_shop where shop_id = ?";
			DataTable table = sqliteDb.ExecuteQuery (sql, shop_id);
			foreach (DataRow row in table.Rows) {
				stockMasterShopModel = ToModel (row);
			}
		}

		public MasterShopModel GetStock ()
		{
			return stockMasterShopModel;
		}

		/// <summary>
		/// Numbers are parsed from each column's string form; text that int.Parse rejects throws
		/// FormatException.
		/// </summary>
		private MasterShopModel ToModel (DataRow row)
		{
			MasterShopModel master_shop = new MasterShopModel ();
			master_shop.shopId = int.Parse (row ["shop_id"].ToString ());
			master_shop.amount = int.Parse (row ["amount"].ToString ());
			master_shop.cost = int.Parse (row ["cost"].ToString ());
			return master_shop;
		}
	}
}
