using System.Collections.Generic;
//this stores a row of data in the queary. Used with DataTable class.
public class DataRow : Dictionary<string,object> 
{
	public DataRow () {}
	/// <summary>
	/// This indexer hides the base Dictionary indexer. A missing column reads as null instead of
	/// throwing, and a write adds or replaces the value.
	/// </summary>
	public object this[string column]
	{
		get
		{
			if(this.ContainsKey(column))
				return base[column];
			return null;
		}
		set
		{
			if(this.ContainsKey(column))
				base[column] = value;
			else
				this.Add(column, value);
		}
	}
}
//this stores a list of DataRow for each wor in the query
public class DataTable 
{
	public List<string> Columns { get; set; }
	public List<DataRow> Rows { get; set; }

	public DataTable()
	{
		this.Columns = new List<string>();
		this.Rows = new List<DataRow>();
	}

	public DataRow this[int row]
	{
		get
		{
			return Rows[row];
		}
	}

	/// <summary>
	/// Values map to Columns by position, for example values[0] goes to Columns[0]. A length
	/// mismatch throws before any row is added.
	/// </summary>
	public void AddRow(object[] values)
	{
		if (values.Length != this.Columns.Count) {
			throw new System.IndexOutOfRangeException("The number of values in the row must match the number of column");
		}

		DataRow row = new DataRow();
		for (int x = 0; x < values.Length; x++)
			row[this.Columns[x]] = values[x];
		this.Rows.Add(row);
	}
}
