/// <summary>
/// Item kinds of MasterItemModel.type: 1 character, 2 crystal, 3 mile (point), 4 marker, 5 search
/// ticket and 6 title, in the order that ComboChallengeRewardListItem's comment gives them.
/// </summary>
public static class InventoryConstants
{
	public enum ItemType
	{
		Character = 1,
		Crystal = 2,
		Energy = 3,
		ItemCategory = 4,
		SearchTicket = 5,
		Title = 6,
	}
}
