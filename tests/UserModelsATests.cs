using System.Collections.Generic;
using System.Linq;
using Garveto;
using Xunit;

/// <summary>
/// Rules of the character and user map models that the screens rely on: the character list's sort
/// orders, levels from experience, the selections kept for enhance/evolve/sell, and which
/// CreateTable keeps the player.
/// </summary>
public class UserModelsATests
{
	private static Dictionary<string, object> Json(string text)
	{
		return MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
	}

	private static string MasterCharacter(int id, int rarity, int cost, int maxLevel)
	{
		return $@"""{id}"": {{""character_id"": {id}, ""name"": ""c{id}"", ""area_id"": 1, ""rarity"": {rarity}, ""type"": 1,
			""cost"": {cost}, ""growth_id"": 1, ""max_level"": {maxLevel}, ""default_hp"": 1, ""default_attack"": 1, ""default_time"": 1,
			""default_heal"": 1, ""default_skill_id"": 0, ""enhance_exp"": 10, ""evolve_character_id"": 0,
			""evolve_material_character_ids"": """", ""evolve_point"": 0, ""sell_point"": 0}}";
	}

	private static string Stock(int stockId, int characterId, int level, int exp, int hp)
	{
		return $@"""{stockId}"": {{""stock_id"": {stockId}, ""character_id"": {characterId}, ""level"": {level}, ""exp"": {exp},
			""hp"": {hp}, ""attack"": 10, ""time"": 3, ""heal"": 5, ""skill_id"": 0, ""skill_level"": 0, ""is_locked"": false, ""is_subspecies"": false}}";
	}

	private static UserCharacterListModel NewCharacters()
	{
		TestScene.NewDataDir();
		TestScene.Add<LocalData>();
		var master = TestScene.Add<MasterCharacterListModel>();
		master.Set(Json("{" + MasterCharacter(1, 2, 5, 5) + "," + MasterCharacter(2, 4, 9, 5) + "," + MasterCharacter(3, 2, 1, 5) + "}"));
		TestScene.Add<MasterGrowthListModel>().Set(Json(@"{""1"": {""growth_id"": 1, ""required_exp_default"": 100, ""required_exp_ratio"": 10}}"));
		var model = TestScene.Add<UserCharacterListModel>();
		model.MultiSet(Json("{" + Stock(10, 1, 2, 150, 300) + "," + Stock(11, 2, 1, 0, 100) + "," + Stock(12, 3, 5, 460, 200) + "," + Stock(13, 1, 3, 210, 150) + "}"));
		return model;
	}

	private static int[] Sorted(UserCharacterListModel model, int sortType)
	{
		model.SetSortUserCharacterListModel(sortType);
		return model.GetSortUserCharacterListModel().Select(kv => kv.Key).ToArray();
	}

	[Fact]
	public void CharacterListSortsBySortCodeWithTiesInGetOrder()
	{
		var model = NewCharacters();

		Assert.Equal(new[] { 13, 12, 11, 10 }, Sorted(model, (int)StateCharacterList.SortType.GET_DESC));
		// Master values (rarity, cost) come from MasterCharacterListModel; equal ones keep the
		// order of getting.
		Assert.Equal(new[] { 11, 10, 12, 13 }, Sorted(model, (int)StateCharacterList.SortType.RARE_DESC));
		Assert.Equal(new[] { 12, 10, 13, 11 }, Sorted(model, (int)StateCharacterList.SortType.COST_ASC));
		// 0 (the character screens' Start) means the order saved by the sort dialog.
		LocalData.Instance.SetCharacterSort((int)StateCharacterList.SortType.HP_ASC);
		Assert.Equal(new[] { 11, 13, 12, 10 }, Sorted(model, 0));

		model.ClearSortUserCharacterListModel();
		Assert.Empty(model.GetSortUserCharacterListModel());
	}

	[Fact]
	public void LevelModelAddsExpUpToTheMaxLevel()
	{
		var model = NewCharacters();
		// Growth 100/10: level 2 starts at 100 exp, level 3 at 210, level 4 at 330, level 5 at 460.
		var stock = model.Get(10);

		var now = model.GetUserCharacterLevelModel(stock, 0);
		Assert.Equal(new[] { 2, 150, 100, 210 }, new[] { now.nextLevel, now.fillAmountExp, now.fillAmountMinExp, now.fillAmountMaxExp });

		var after = model.GetUserCharacterLevelModel(stock, 200);
		Assert.Equal(new[] { 4, 350, 330, 460 }, new[] { after.nextLevel, after.fillAmountExp, after.fillAmountMinExp, after.fillAmountMaxExp });

		// At the max level the screens draw a full gauge (min == max == int.MaxValue).
		var max = model.GetUserCharacterLevelModel(stock, 100000);
		Assert.Equal(5, max.nextLevel);
		Assert.Equal(int.MaxValue, max.fillAmountMinExp);
		Assert.Equal(int.MaxValue, max.fillAmountMaxExp);
	}

	[Fact]
	public void SelectionsAddDeleteClearAndKeepTheValuesFromWhenTheyWereChosen()
	{
		var model = NewCharacters();

		model.AddEnhanceMaterialList(11);
		model.AddEnhanceMaterialList(12);
		model.DeleteEnhanceMaterialList(11);
		Assert.Equal(new[] { 12 }, model.GetEnhanceMaterialList().Keys);
		Assert.Equal(3, model.GetEnhanceMaterialList()[12].characterId);
		model.DeleteAllEnhanceMaterialList();
		Assert.Empty(model.GetEnhanceMaterialList());

		model.AddSellList(10);
		model.AddSellList(13);
		model.DeleteSellList(10);
		Assert.Equal(new[] { 13 }, model.GetSellList().Keys);
		model.DeleteAllSellList();
		Assert.Empty(model.GetSellList());

		// The evolve result reads the character from before the server's reply replaced the list.
		model.SetEvolveStock(10);
		model.MultiSet(Json("{" + Stock(10, 2, 1, 0, 500) + "}"));
		Assert.Equal(1, model.GetEvolveStock().characterId);
		Assert.Equal(2, model.Get(10).characterId);
		model.DeleteEvolveStock();
		Assert.Equal(0, model.GetEvolveStock().stockId);
	}

	[Fact]
	public void UserMapCreateTableFalseKeepsThePlayerAndTrueWipesIt()
	{
		TestScene.NewDataDir();
		var model = TestScene.Add<UserMapModel>();
		model.CreateTable(false);
		// No row yet: userId 0 is how the title screen knows a new player.
		Assert.Equal(0L, model.Get().userId);

		model.Set(Json(@"{""user_id"": 12345, ""name"": null, ""rank"": 3, ""now_exp"": 10, ""need_exp"": 50,
			""last_stamina"": 20, ""stamina_updated_at"": 1700000000, ""crystal"": 1, ""crystal_free"": 2, ""point"": 300,
			""marker"": 4, ""deck_id"": 2, ""character_capacity"": 50, ""login_bonus_day"": 1, ""login_bonus_flag"": true,
			""tutorial_progress"": 0, ""transfer_code"": ""ABC"", ""transfer_version"": 7}"));
		model.CreateTable(false);
		Assert.Equal(12345L, model.Get(true).userId);
		Assert.Equal(2, model.Get().deckId);

		// The deck screen's copy is kept until StateCharacterMenu resets its userId.
		var tmp = model.GetTmpForDeck();
		tmp.deckId = 4;
		model.SetTmpForDeck(tmp);
		Assert.Equal(4, model.GetTmpForDeck().deckId);
		model.userMapTmpDeckModel.userId = 0;
		Assert.Equal(2, model.GetTmpForDeck().deckId);

		model.CreateTable(true);
		Assert.Equal(0L, model.Get().userId);
		Assert.Equal(0L, model.Get(true).userId);
	}
}
