/*
 * Copies growth master data from a decoded JSON dictionary into the master_growth table of the
 * local SQLite file, and reads it back as structs of three integers. Set calls CreateTable, which
 * drops the table by default, and then inserts one row for each entry that has a growth_id. GetAll
 * and Get select from that table and parse each column with int.Parse. Each method opens its own
 * SqliteDatabase on the shared path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using P31RestKit;
using MiniJSON;

namespace Garveto {
	public class MasterGrowthListModel : SingletonMonoBehaviour<MasterGrowthListModel>
	{
	    /// <summary>
	    /// One master_growth row; all three fields are stored and returned as plain integers.
	    /// </summary>
	    public struct MasterGrowthModel
	    {
	        public int growthId;
	        public int requiredExpDefault;
	        public int requiredExpRatio;
	    }
		
	    /// <summary>
	    /// Only the component matching Instance stays and persists across scene loads; any other
	    /// copy destroys itself.
	    /// </summary>
	    public void Awake()
	    {
	        if (this != Instance)
	        {
	            Destroy(this);
	            return;
	        }		
	        DontDestroyOnLoad(this.gameObject);
	    }
		
		/// <summary>
		/// The default drop empties the table; pass false when only the table's existence must be
		/// ensured.
		/// </summary>
		public void CreateTable (bool drop = true)
		{
			SqliteDatabase sqliteDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			
			if (drop) {
				string sqlQueryDrop = "drop table if exists master_growth";
				sqliteDB.ExecuteQuery (sqlQueryDrop);
			}
			
			string sqlQuery = "create table if not exists master_growth(growth_id int, required_exp_default int, required_exp_ratio int, primary key(growth_id))";
			sqliteDB.ExecuteQuery (sqlQuery);
			return;
		}
	
		public void Set(Dictionary<string, object> master_growth_objects)
		{
			// The drop inside CreateTable means growth rows missing from this input are gone
			// afterwards; a duplicated growth_id keeps the last entry written.
			CreateTable ();
			
			SqliteDatabase sqliteDB = new SqliteDatabase (Application.persistentDataPath + "/db/garveto.db");
			
			foreach (object m in master_growth_objects.Values)
			{
				Dictionary<string, object> model = (Dictionary<string, object>)m;
				
				// required_exp_default and required_exp_ratio are read without a key check, so
				// either one missing throws KeyNotFoundException.
				if (model.ContainsKey ("growth_id")) {
					string insertQuery = "insert or replace into master_growth (growth_id, required_exp_default, required_exp_ratio) " + 
						"values(" + 
						SqlInteger(model ["growth_id"]) + ", " +
						SqlInteger(model ["required_exp_default"]) + ", " +
						SqlInteger(model ["required_exp_ratio"]) + ")";
					sqliteDB.ExecuteNonQuery (insertQuery);		
				}
			}			
			return;
		}
		
		/// <summary>
		/// Returns all rows keyed by growth_id; an empty table returns an empty dictionary.
		/// </summary>
		public Dictionary<int, MasterGrowthModel> GetAll()
		{
			Dictionary<int, MasterGrowthModel> result = new Dictionary<int, MasterGrowthModel>();
			SqliteDatabase sqliteDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			
			string sqlQuery = "select * from master_growth";			
			DataTable dt = sqliteDB.ExecuteQuery(sqlQuery);
			
			foreach (DataRow dr in dt.Rows) 
			{
				MasterGrowthModel model = new MasterGrowthModel();
				model.growthId = int.Parse(dr["growth_id"].ToString());
				model.requiredExpDefault = int.Parse(dr["required_exp_default"].ToString());
				model.requiredExpRatio = int.Parse(dr["required_exp_ratio"].ToString());
				result.Add(model.growthId, model);	
			}
			return result;
		}
		
		/// <summary>
		/// A growth_id with no row returns a struct whose three fields are all zero.
		/// </summary>
		public MasterGrowthModel Get(int growth_id)
		{
			MasterGrowthModel model = new MasterGrowthModel();
			SqliteDatabase sqliteDB = new SqliteDatabase(Application.persistentDataPath + "/db/garveto.db");
			
			string sqlQuery = "select * from master_growth where growth_id = " + growth_id.ToString();			
			DataTable dt = sqliteDB.ExecuteQuery(sqlQuery);
			
			foreach (DataRow dr in dt.Rows) 
			{
				model.growthId = int.Parse(dr["growth_id"].ToString());
				model.requiredExpDefault = int.Parse(dr["required_exp_default"].ToString());
				model.requiredExpRatio = int.Parse(dr["required_exp_ratio"].ToString());
			}
			return model;
		}

		/// <summary>
		/// Turns a JSON number or an integer string into an integer literal; fractions round half
		/// to even (2.5 becomes 2, 3.5 becomes 4), and null becomes 0.
		/// </summary>
		private static string SqlInteger(object value)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}
	}
}
