/// <summary>
/// The character list's sort codes as CharacterListItem names them. The values are those of
/// StateCharacterList.SortType, which LocalData stores and StateCharacterList.sortType holds:
/// creation time is GET, rarity is RARE; friendship and last used, which show no value, take the
/// type and skill codes.
/// </summary>
public static class SortType
{
	public const int CREATE_TIME_UP = 1;
	public const int CREATE_TIME_DOWN = 2;
	public const int FRIENDSHIP_UP = 3;
	public const int FRIENDSHIP_DOWN = 4;
	public const int RARITY_UP = 5;
	public const int RARITY_DOWN = 6;
	public const int COST_UP = 7;
	public const int COST_DOWN = 8;
	public const int LEVEL_UP = 9;
	public const int LEVEL_DOWN = 10;
	public const int HP_UP = 11;
	public const int HP_DOWN = 12;
	public const int ATTACK_UP = 13;
	public const int ATTACK_DOWN = 14;
	public const int LAST_USED_UP = 15;
	public const int LAST_USED_DOWN = 16;
}
