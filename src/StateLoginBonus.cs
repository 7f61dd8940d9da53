/*
 * Shows a login-bonus popup with five reward slots: two days before the user's current bonus day,
 * the current day, and two days after. On Start it reads the user's bonus day and walks the master
 * bonus list once, filling the slot whose offset matches each entry. Reward art for character
 * rewards arrives through an asynchronous atlas callback. One touch plays a closing sound, fires
 * the caller's callback and starts the close animation, and destroying the object unloads unused
 * assets.
 */
using System;
using UnityEngine;
using Garveto;

/// <summary>
/// Singleton popup; duplicate instances remove themselves in Awake.
/// </summary>
public class StateLoginBonus : SingletonMonoBehaviour<StateLoginBonus> {

	[SerializeField]
	public Animation animations;

	/// <summary>
	/// Spun a little every frame by Update.
	/// </summary>
	[SerializeField]
	private GameObject gokou;

	/// <summary>
	/// Panel for the slot two days before the current day; this and the other day panels start
	/// hidden and are shown only when a master entry lands on their offset.
	/// </summary>
	[SerializeField]
	private GameObject twoDaysAgo;

	[SerializeField]
	private GameObject oneDayAgo;

	[SerializeField]
	private GameObject afterOneDay;

	[SerializeField]
	private GameObject afterTwoDays;

	/// <summary>
	/// Slot images are numbered 1 to 5 in day order: 1 is two days before, 3 is the current day, 5
	/// is two days after.
	/// </summary>
	[SerializeField]
	private GameObject itemImageCharacter1;

	[SerializeField]
	private GameObject itemImageCharacter2;

	[SerializeField]
	private GameObject itemImageCharacter3;

	[SerializeField]
	private GameObject itemImageCharacter4;

	[SerializeField]
	private GameObject itemImageCharacter5;

	[SerializeField]
	private GameObject itemImageType1;

	[SerializeField]
	private GameObject itemImageType2;

	[SerializeField]
	private GameObject itemImageType3;

	[SerializeField]
	private GameObject itemImageType4;

	[SerializeField]
	private GameObject itemImageType5;

	[SerializeField]
	private GameObject itemImageCrystal1;

	[SerializeField]
	private GameObject itemImageCrystal2;

	[SerializeField]
	private GameObject itemImageCrystal3;

	[SerializeField]
	private GameObject itemImageCrystal4;

	[SerializeField]
	private GameObject itemImageCrystal5;

	[SerializeField]
	private GameObject itemImagePoint1;

	[SerializeField]
	private GameObject itemImagePoint2;

	[SerializeField]
	private GameObject itemImagePoint3;

	[SerializeField]
	private GameObject itemImagePoint4;

	[SerializeField]
	private GameObject itemImagePoint5;

	[SerializeField]
	private GameObject itemImageMarker1;

	[SerializeField]
	private GameObject itemImageMarker2;

	[SerializeField]
	private GameObject itemImageMarker3;

	[SerializeField]
	private GameObject itemImageMarker4;

	[SerializeField]
	private GameObject itemImageMarker5;

	/// <summary>
	/// Amount text per slot, written as "× amount" for counted rewards and cleared for character
	/// rewards.
	/// </summary>
	[SerializeField]
	private UILabel countLabel1;

	[SerializeField]
	private UILabel countLabel2;

	[SerializeField]
	private UILabel countLabel3;

	[SerializeField]
	private UILabel countLabel4;

	[SerializeField]
	private UILabel countLabel5;

	/// <summary>
	/// Source of loginBonusDay, which sets which master entries fill the five slots; assigned in
	/// Start before setLoginBonus runs.
	/// </summary>
	private UserMapModel.MapModel userMapModel;
	private MasterLoginBonusListModel.MasterLoginBonusModel masterLoginBonusStockModel;

	/// <summary>
	/// Optional hook set by the caller; TouchEvent runs it, if non-null, before the close animation
	/// starts.
	/// </summary>
	public Callback callback;
	public delegate void Callback();

	/// <summary>
	/// Latch set by the first touch and never cleared, so the popup can only be closed once.
	/// </summary>
	private bool isPress = false;

	public void Awake() {
		// Any instance other than the registered singleton destroys its own GameObject, leaving
		// one popup.
		if (this != SingletonMonoBehaviour<StateLoginBonus>.Instance) {
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
	}

	void Start() {
		// Start runs after every Awake, so the user model is fetched before the slots are built.
		userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.Get(false);
		setLoginBonus ();
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("popup_start");
	}

	void Update() {
		// Turns 0.2 degrees about Z per frame, not scaled by frame time, so the spin speed follows
		// the frame rate.
		gokou.transform.Rotate (0, 0, 0.2f);
	}

	/// <summary>
	/// Fills the five slots from the master bonus list, treating each entry's position in
	/// enumeration order, counted from 1, as its day number.
	/// </summary>
	void setLoginBonus () {
		//初期状態
		twoDaysAgo.SetActive(false);
		oneDayAgo.SetActive(false);
		afterOneDay.SetActive(false);
		afterTwoDays.SetActive(false);

		// Markers for all five slots are hidden here up front, while the other reward images are
		// reset only inside the branch of a slot that matches.
		itemImageMarker1.SetActive (false);
		itemImageMarker2.SetActive (false);
		itemImageMarker3.SetActive (false);
		itemImageMarker4.SetActive (false);
		itemImageMarker5.SetActive (false);

		// Day number of the entry being visited. For example, with loginBonusDay 1 the counts 1, 2
		// and 3 fill slots 3, 4 and 5, and slots 1 and 2 stay hidden because no count equals -1 or
		// 0.
		var count = 1;
		foreach (MasterLoginBonusListModel.MasterLoginBonusModel loginBonusModel in SingletonMonoBehaviour<MasterLoginBonusListModel>.Instance.GetAll().Values) {
			// Each of the five checks compares the same count with a different offset, so one
			// entry fills at most one slot.
			if (count == userMapModel.loginBonusDay - 2) {
				twoDaysAgo.SetActive(true);
				itemImageCharacter1.SetActive (false);
				itemImageType1.SetActive (false);
				itemImageCrystal1.SetActive (false);
				itemImagePoint1.SetActive (false);
				// Reward type codes: 1 is a character, and 2, 3 and 4 are counted rewards. Any
				// other code leaves every image in the slot hidden and the label unchanged.
				if (loginBonusModel.type == 1) {
					itemImageCharacter1.SetActive (true);
					itemImageType1.SetActive (true);
					// For character rewards the entry's value is the character key used to look up
					// the master character.
					MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (loginBonusModel.value);
					UISprite characterSprite = (UISprite)itemImageCharacter1.GetComponent (typeof(UISprite));
					// Clears the sprite before the download so it shows nothing until the atlas
					// arrives.
					characterSprite.spriteName = string.Empty;
					// The callback runs when the atlas is ready, then sets the atlas and a sprite
					// named "<characterId>_small".
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (masterCharacterModel.characterId, (UIAtlas atlas) => {
						characterSprite.atlas = atlas;
						characterSprite.spriteName = masterCharacterModel.characterId + "_small";
					});
					UISprite typeSprite = (UISprite)itemImageType1.GetComponent (typeof(UISprite));
					// The frame sprite name is built from the character's type.
					typeSprite.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
					countLabel1.text = string.Empty;
				} else if (loginBonusModel.type == 2) {
					itemImageCrystal1.SetActive (true);
					countLabel1.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 3) {
					itemImagePoint1.SetActive (true);
					countLabel1.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 4) {
					itemImageMarker1.SetActive (true);
					countLabel1.text = "× " + loginBonusModel.amount;
				}
			}
			if (count == userMapModel.loginBonusDay - 1) {
				oneDayAgo.SetActive(true);
				itemImageCharacter2.SetActive (false);
				itemImageType2.SetActive (false);
				itemImageCrystal2.SetActive (false);
				itemImagePoint2.SetActive (false);
				if (loginBonusModel.type == 1) {
					itemImageCharacter2.SetActive (true);
					itemImageType2.SetActive (true);
					MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (loginBonusModel.value);
					UISprite characterSprite = (UISprite)itemImageCharacter2.GetComponent (typeof(UISprite));
					characterSprite.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (masterCharacterModel.characterId, (UIAtlas atlas) => {
						characterSprite.atlas = atlas;
						characterSprite.spriteName = masterCharacterModel.characterId + "_small";
					});
					UISprite typeSprite = (UISprite)itemImageType2.GetComponent (typeof(UISprite));
					typeSprite.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
					countLabel2.text = string.Empty;
				} else if (loginBonusModel.type == 2) {
					itemImageCrystal2.SetActive (true);
					countLabel2.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 3) {
					itemImagePoint2.SetActive (true);
					countLabel2.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 4) {
					itemImageMarker2.SetActive (true);
					countLabel2.text = "× " + loginBonusModel.amount;
				}
			}
			// Current day: the same filling logic as the other slots, but without a panel to
			// switch on.
			if (count == userMapModel.loginBonusDay) {
				itemImageCharacter3.SetActive (false);
				itemImageType3.SetActive (false);
				itemImageCrystal3.SetActive (false);
				itemImagePoint3.SetActive (false);
				if (loginBonusModel.type == 1) {
					itemImageCharacter3.SetActive (true);
					itemImageType3.SetActive (true);
					MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (loginBonusModel.value);
					UISprite characterSprite = (UISprite)itemImageCharacter3.GetComponent (typeof(UISprite));
					characterSprite.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (masterCharacterModel.characterId, (UIAtlas atlas) => {
						characterSprite.atlas = atlas;
						characterSprite.spriteName = masterCharacterModel.characterId + "_small";
					});
					UISprite typeSprite = (UISprite)itemImageType3.GetComponent (typeof(UISprite));
					typeSprite.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
					countLabel3.text = string.Empty;
				} else if (loginBonusModel.type == 2) {
					itemImageCrystal3.SetActive (true);
					countLabel3.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 3) {
					itemImagePoint3.SetActive (true);
					countLabel3.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 4) {
					itemImageMarker3.SetActive (true);
					countLabel3.text = "× " + loginBonusModel.amount;
				}
			}
			// Slots 4 and 5 show upcoming rewards. An entry appears here only if the master list
			// is long enough to reach loginBonusDay + 1 or + 2.
			if (count == userMapModel.loginBonusDay + 1) {
				afterOneDay.SetActive(true);
				itemImageCharacter4.SetActive (false);
				itemImageType4.SetActive (false);
				itemImageCrystal4.SetActive (false);
				itemImagePoint4.SetActive (false);
				if (loginBonusModel.type == 1) {
					itemImageCharacter4.SetActive (true);
					itemImageType4.SetActive (true);
					MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (loginBonusModel.value);
					UISprite characterSprite = (UISprite)itemImageCharacter4.GetComponent (typeof(UISprite));
					characterSprite.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (masterCharacterModel.characterId, (UIAtlas atlas) => {
						characterSprite.atlas = atlas;
						characterSprite.spriteName = masterCharacterModel.characterId + "_small";
					});
					UISprite typeSprite = (UISprite)itemImageType4.GetComponent (typeof(UISprite));
					typeSprite.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
					countLabel4.text = string.Empty;
				} else if (loginBonusModel.type == 2) {
					itemImageCrystal4.SetActive (true);
					countLabel4.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 3) {
					itemImagePoint4.SetActive (true);
					countLabel4.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 4) {
					itemImageMarker4.SetActive (true);
					countLabel4.text = "× " + loginBonusModel.amount;
				}
			}
			if (count == userMapModel.loginBonusDay + 2) {
				afterTwoDays.SetActive(true);
				itemImageCharacter5.SetActive (false);
				itemImageType5.SetActive (false);
				itemImageCrystal5.SetActive (false);
				itemImagePoint5.SetActive (false);
				if (loginBonusModel.type == 1) {
					itemImageCharacter5.SetActive (true);
					itemImageType5.SetActive (true);
					MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (loginBonusModel.value);
					UISprite characterSprite = (UISprite)itemImageCharacter5.GetComponent (typeof(UISprite));
					characterSprite.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (masterCharacterModel.characterId, (UIAtlas atlas) => {
						characterSprite.atlas = atlas;
						characterSprite.spriteName = masterCharacterModel.characterId + "_small";
					});
					UISprite typeSprite = (UISprite)itemImageType5.GetComponent (typeof(UISprite));
					typeSprite.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
					countLabel5.text = string.Empty;
				} else if (loginBonusModel.type == 2) {
					itemImageCrystal5.SetActive (true);
					countLabel5.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 3) {
					itemImagePoint5.SetActive (true);
					countLabel5.text = "× " + loginBonusModel.amount;
				} else if (loginBonusModel.type == 4) {
					itemImageMarker5.SetActive (true);
					countLabel5.text = "× " + loginBonusModel.amount;
				}
			}
			// Advanced after all five checks, so the comparisons for one entry all use the same
			// day number.
			count++;
		}
	}

	/// <summary>
	/// Handles the close touch. Repeated touches return early because of isPress.
	/// </summary>
	public void TouchEvent() {
		if (this.isPress) {
			return;
		}
		this.isPress = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
		if (callback != null) {
			// The callback runs before the close animation is queued, so it fires while the popup
			// is still fully shown.
			callback();
		}
		// QueueMode.PlayNow starts "PopupEnd" at once instead of waiting for other queued clips.
		animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
	}

	/// <summary>
	/// Removes the whole popup GameObject, which in turn runs OnDestroy.
	/// </summary>
	private void destroy() {
		Destroy(base.gameObject);
	}
	void OnDestroy() {
		// Frees assets no longer referenced once the popup is gone; the unload runs
		// asynchronously.
		Resources.UnloadUnusedAssets();
	}
}
