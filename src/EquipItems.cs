using UnityEngine;

/// <summary>
/// Add this script to any object to equip or attach items to it automatically on the specified set of attachment points.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
	/// <summary>
	/// Item ids to equip at Start; ids not found in InvDatabase are logged and skipped.
	/// </summary>
	public int[] itemIDs;

	void Start ()
	{
		if (itemIDs != null && itemIDs.Length > 0)
		{
			// Get/add the equipment component to equip items on this object
			InvEquipment eq = GetComponent<InvEquipment>();
			if (eq == null) eq = gameObject.AddComponent<InvEquipment>();

			// Random.Range with int arguments excludes the maximum, so _LastDoNotUse itself is
			// never chosen.
			int maxIndex = (int)InvGameItem.Quality._LastDoNotUse;

			for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
			{
				int id = itemIDs[i];
				InvBaseItem bi = InvDatabase.FindByID(id);

				if (bi != null)
				{
					InvGameItem gi = new InvGameItem(id, bi);
					gi.quality = (InvGameItem.Quality)Random.Range(0, maxIndex);
					gi.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);
					eq.Equip(gi);
				}
				else Debug.LogWarning("Can't resolve the item ID of " + id);
			}
		}
		// The component removes itself after one run, so equipping happens once; it happens even
		// when there are no ids.
		Destroy(this);
	}
}
