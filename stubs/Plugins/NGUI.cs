// Stand-in for the parts of NGUI the game uses: widgets (UIWidget, UISprite, UITexture, UILabel) and
// UIAtlas are components that only keep the values they are given; they draw nothing and lay nothing
// out. Also NGUITools.RandomRange and the inventory-example types that EquipItems.cs uses, with no
// item database (InvDatabase finds no item).
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int depth;
	// A widget in a prefab has a size; 100 stands in for the unknown one.
	public int width = 100;
	public int height = 100;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UIBasicSprite : UIWidget
{
	[SerializeField] float mFillAmount = 1f;

	// As NGUI's, the amount is kept between 0 and 1.
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
	}
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UIAtlas : MonoBehaviour
{
}

public static class NGUITools
{
	/// <summary>
	/// A random int from min to max, both included.
	/// </summary>
	public static int RandomRange(int min, int max)
	{
		if (min >= max)
			return min;
		return Random.Range(min, max + 1);
	}
}

public class InvBaseItem
{
	public int minItemLevel = 1;
	public int maxItemLevel = 1;
}

public static class InvDatabase
{
	/// <summary>
	/// There is no item database here, so no id is found.
	/// </summary>
	public static InvBaseItem FindByID(int id32)
	{
		return null;
	}
}

public class InvGameItem
{
	// _LastDoNotUse only marks the end of the list; Normal is the one ordinary quality.
	public enum Quality
	{
		Normal,
		_LastDoNotUse,
	}

	public int id;
	public InvBaseItem baseItem;
	public Quality quality = Quality.Normal;
	public int itemLevel = 1;

	public InvGameItem(int id, InvBaseItem bi)
	{
		this.id = id;
		baseItem = bi;
	}
}

public class InvEquipment : MonoBehaviour
{
	public List<InvGameItem> equippedItems = new List<InvGameItem>();

	/// <summary>
	/// Keeps the item. There are no slots, so no item is replaced: returns null.
	/// </summary>
	public InvGameItem Equip(InvGameItem item)
	{
		equippedItems.Add(item);
		return null;
	}
}
