using System.Collections.Generic;
using Garveto;
using MiniJSON;
using Xunit;

public class FoundationTests
{
	[Fact]
	public void AreasOfAReplyAreStoredAndReadBack()
	{
		TestScene.NewDataDir();
		var areas = TestScene.Add<MasterAreaListModel>();
		areas.Set(Json.Deserialize("{\"1\":{\"area_id\":1,\"name\":\"関東\"},\"2\":{\"area_id\":2,\"name\":\"近畿 \\\"west\\\"\"}}") as Dictionary<string, object>);

		Assert.Equal(new[] { 1, 2 }, areas.GetAll().Keys);
		Assert.Equal("近畿 \"west\"", areas.Get(2).name);
		// An unknown id gives an empty model.
		Assert.Equal(0, areas.Get(9).areaId);

		// A later reply replaces the whole table.
		areas.Set(Json.Deserialize("{\"3\":{\"area_id\":3,\"name\":\"九州\"}}") as Dictionary<string, object>);
		Assert.Equal(new[] { 3 }, areas.GetAll().Keys);
	}

	[Fact]
	public void DataTableRowsFollowTheColumns()
	{
		var table = new DataTable();
		table.Columns.Add("count(*)");
		table.AddRow(new object[] { 1L });

		Assert.Equal("1", table.Rows[0]["count(*)"].ToString());
		// A missing column reads as null; a row of the wrong length is refused.
		Assert.Null(table[0]["name"]);
		Assert.Throws<System.IndexOutOfRangeException>(() => table.AddRow(new object[] { 1L, 2L }));
		Assert.Single(table.Rows);
	}
}
