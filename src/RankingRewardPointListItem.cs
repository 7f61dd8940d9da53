/*
 * Shows one reward tier of a point ranking. Start prints the tier's point threshold, shows a stamp
 * once the player's ranking point reaches it, and calls setRewards to fill up to four slots from
 * the tier's item ids by item type. setRewards records which slots hold a search ticket so Update
 * can restore them. PressStartEvent and PressEndEvent work as a pair: the first stores the press
 * position, and the second turns a short press into a tap. That tap opens an item detail dialog
 * through the matching itemNPressEvent method.
 */
using UnityEngine;
using Garveto;

public class RankingRewardPointListItem : MonoBehaviour
{
    /// <summary>
    /// Parent scroll view. Update adds its local y to this row's local y to decide visibility.
    /// </summary>
    [SerializeField]
    private GameObject scrollView = null;

    [SerializeField]
    private UILabel pointLabel = null;

    /// <summary>
    /// Shown by Start when the threshold is at or below the player's current ranking point.
    /// </summary>
    [SerializeField]
    private GameObject stamp = null;

    /// <summary>
    /// Root of reward slot 1. The four list objects are the slot parents that setRewards turns on,
    /// one per item. PressEndEvent measures tap distance from their world positions.
    /// </summary>
    [SerializeField]
    private GameObject list1 = null;

    [SerializeField]
    private GameObject list2 = null;

    [SerializeField]
    private GameObject list3 = null;

    [SerializeField]
    private GameObject list4 = null;

    /// <summary>
    /// Sprites are only filled for Character rewards, but Update switches these objects on and off
    /// in every slot.
    /// </summary>
    [SerializeField]
    private UISprite characterImage1 = null;

    [SerializeField]
    private UISprite characterImage2 = null;

    [SerializeField]
    private UISprite characterImage3 = null;

    [SerializeField]
    private UISprite characterImage4 = null;

    [SerializeField]
    private UISprite characterType1 = null;

    [SerializeField]
    private UISprite characterType2 = null;

    [SerializeField]
    private UISprite characterType3 = null;

    [SerializeField]
    private UISprite characterType4 = null;

    /// <summary>
    /// Per-slot icons for Crystal rewards. The point, marker, search ticket and title objects below
    /// follow the same slot order for Energy, ItemCategory, SearchTicket and Title rewards.
    /// </summary>
    [SerializeField]
    private GameObject crystal1 = null;

    [SerializeField]
    private GameObject crystal2 = null;

    [SerializeField]
    private GameObject crystal3 = null;

    [SerializeField]
    private GameObject crystal4 = null;

    [SerializeField]
    private GameObject point1 = null;

    [SerializeField]
    private GameObject point2 = null;

    [SerializeField]
    private GameObject point3 = null;

    [SerializeField]
    private GameObject point4 = null;

    [SerializeField]
    private GameObject marker1 = null;

    [SerializeField]
    private GameObject marker2 = null;

    [SerializeField]
    private GameObject marker3 = null;

    [SerializeField]
    private GameObject marker4 = null;

    [SerializeField]
    private GameObject searchTicket1 = null;

    [SerializeField]
    private GameObject searchTicket2 = null;

    [SerializeField]
    private GameObject searchTicket3 = null;

    [SerializeField]
    private GameObject searchTicket4 = null;

    [SerializeField]
    private UITexture searchTicketImage1 = null;

    [SerializeField]
    private UITexture searchTicketImage2 = null;

    [SerializeField]
    private UITexture searchTicketImage3 = null;

    [SerializeField]
    private UITexture searchTicketImage4 = null;

    [SerializeField]
    private GameObject title1 = null;

    [SerializeField]
    private GameObject title2 = null;

    [SerializeField]
    private GameObject title3 = null;

    [SerializeField]
    private GameObject title4 = null;

    [SerializeField]
    private UILabel titleLabel1 = null;

    [SerializeField]
    private UILabel titleLabel2 = null;

    [SerializeField]
    private UILabel titleLabel3 = null;

    [SerializeField]
    private UILabel titleLabel4 = null;

    /// <summary>
    /// Amount text per slot: × followed by the amount for counted rewards, or empty for Character
    /// and Title rewards.
    /// </summary>
    [SerializeField]
    private UILabel amountLabel1 = null;

    [SerializeField]
    private UILabel amountLabel2 = null;

    [SerializeField]
    private UILabel amountLabel3 = null;

    [SerializeField]
    private UILabel amountLabel4 = null;

    /// <summary>
    /// Must be assigned before Start. Its point is the threshold, and its itemIds lists the
    /// rewards, of which only the first four are shown.
    /// </summary>
    public MasterRankingRewardPointListModel.MasterRankingRewardPointModel masterRankingRewardPointModel;

    #region private
    /// <summary>
    /// Screen position stored by PressStartEvent and compared with the release position in
    /// PressEndEvent.
    /// </summary>
    private Vector3 position;

    /// <summary>
    /// Whether each of slots 1 to 4 holds a search ticket reward. Set in setRewards.
    /// </summary>
    private bool[] searchTicketSlots = new bool[4];
    #endregion

    // Use this for initialization
    private void Start()
    {
        // Shown as the number followed by pt, for example 500pt.
        this.pointLabel.text = this.masterRankingRewardPointModel.point + "pt";
        // Compared against the player's entry held by StateRanking. With a threshold of 500, a
        // player point of 500 shows the stamp and 499 hides it. The check runs only here, once.
        this.stamp.SetActive(this.masterRankingRewardPointModel.point <= SingletonMonoBehaviour<StateRanking>.Instance.userRankingModel.point);
        this.setRewards();
    }

    // Update is called once per frame
    private void Update()
    {
        // Uses the same band as the ranking row: the scroll view's y plus the row's y must lie
        // between -350 and 250. Both search ticket icons and character images are toggled here.
        // Search ticket icons are shown only in slots holding a search ticket; character images
        // are toggled on every frame in all slots, including empty slots.
        if (this.scrollView.transform.localPosition.y + gameObject.transform.localPosition.y < -350 || 250 < this.scrollView.transform.localPosition.y + gameObject.transform.localPosition.y)
        {
            // Outside the band, every search ticket icon and character image is hidden, whatever
            // the slot holds.
            this.searchTicket1.gameObject.SetActive(false);
            this.searchTicket2.gameObject.SetActive(false);
            this.searchTicket3.gameObject.SetActive(false);
            this.searchTicket4.gameObject.SetActive(false);
            this.characterImage1.gameObject.SetActive(false);
            this.characterImage2.gameObject.SetActive(false);
            this.characterImage3.gameObject.SetActive(false);
            this.characterImage4.gameObject.SetActive(false);
        }
        else
        {
            // For example, with a crystal in slot 1 and a ticket in slot 2, only searchTicket2
            // turns back on.
            this.searchTicket1.gameObject.SetActive(this.searchTicketSlots[0]);
            this.searchTicket2.gameObject.SetActive(this.searchTicketSlots[1]);
            this.searchTicket3.gameObject.SetActive(this.searchTicketSlots[2]);
            this.searchTicket4.gameObject.SetActive(this.searchTicketSlots[3]);
            this.characterImage1.gameObject.SetActive(true);
            this.characterImage2.gameObject.SetActive(true);
            this.characterImage3.gameObject.SetActive(true);
            this.characterImage4.gameObject.SetActive(true);
        }
    }

    private void setRewards()
    {
        // Everything is hidden before the loop so that slots past the last item stay hidden. With
        // two item ids, only list1 and list2 are turned on.
        this.list1.SetActive(false);
        this.list2.SetActive(false);
        this.list3.SetActive(false);
        this.list4.SetActive(false);

        // Crystal
        this.crystal1.SetActive(false);
        this.crystal2.SetActive(false);
        this.crystal3.SetActive(false);
        this.crystal4.SetActive(false);

        // Point
        this.point1.SetActive(false);
        this.point2.SetActive(false);
        this.point3.SetActive(false);
        this.point4.SetActive(false);

        // Marker
        this.marker1.SetActive(false);
        this.marker2.SetActive(false);
        this.marker3.SetActive(false);
        this.marker4.SetActive(false);

        // SearchTicket
        this.searchTicket1.SetActive(false);
        this.searchTicket2.SetActive(false);
        this.searchTicket3.SetActive(false);
        this.searchTicket4.SetActive(false);

        // Title
        this.title1.SetActive(false);
        this.title2.SetActive(false);
        this.title3.SetActive(false);
        this.title4.SetActive(false);

        // reset
        this.characterImage1.spriteName = string.Empty;
        this.characterType1.spriteName = string.Empty;
        this.characterImage2.spriteName = string.Empty;
        this.characterType2.spriteName = string.Empty;
        this.characterImage3.spriteName = string.Empty;
        this.characterType3.spriteName = string.Empty;
        this.characterImage4.spriteName = string.Empty;
        this.characterType4.spriteName = string.Empty;

        this.titleLabel1.text = string.Empty;
        this.titleLabel2.text = string.Empty;
        this.titleLabel3.text = string.Empty;
        this.titleLabel4.text = string.Empty;

        // One-based slot counter, matched against the four branches below. A fifth or later item
        // matches none of them and is skipped.
        int mpItemIndex = 1;
        foreach (int itemId in this.masterRankingRewardPointModel.itemIds)
        {
            // Looked up before the slot check, so every item id goes through the master list,
            // including those past the fourth. If the type matches none of the branches, the slot
            // stays shown with no icon and its amount label unwritten.
            MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(itemId);

            if (mpItemIndex == 1)
            {
                // The slot root is shown for any item reaching this slot, whatever its type.
                this.list1.SetActive(true);

                if (masterItemModel.type == (int)InventoryConstants.ItemType.Character)
                {
                    // For Character rewards, the item's value is the character id, used for both
                    // the image and the type frame lookup.
                    int iconCharacterId = masterItemModel.value;

                    // Cleared before the request, so the image stays blank until the atlas
                    // arrives. The callback then sets the atlas and the sprite <id>_small, using
                    // the local id it captured.
                    this.characterImage1.spriteName = string.Empty;
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(iconCharacterId, delegate (UIAtlas atlas)
                    {
                        this.characterImage1.atlas = atlas;
                        this.characterImage1.spriteName = iconCharacterId + "_small";
                    });

                    MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(masterItemModel.value);
                    this.characterType1.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

                    // Character rewards show no count.
                    this.amountLabel1.text = string.Empty;
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Crystal)
                {
                    this.crystal1.SetActive(true);
                    // Counted rewards show × and the amount; for example, an amount of 50 gives ×
                    // 50.
                    this.amountLabel1.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Energy)
                {
                    this.point1.SetActive(true);
                    this.amountLabel1.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.ItemCategory)
                {
                    this.marker1.SetActive(true);
                    this.amountLabel1.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.SearchTicket)
                {
                    // Cleared before the request, so nothing is drawn until AssetDownload hands
                    // back the texture for the item's value.
                    this.searchTicketImage1.mainTexture = null;
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(masterItemModel.value, delegate (Texture texture)
                    {
                        this.searchTicketImage1.mainTexture = texture;
                    });

                    this.searchTicket1.SetActive(true);
                    // Recorded so Update can turn this icon back on when the row re-enters the
                    // band.
                    this.searchTicketSlots[0] = true;
                    this.amountLabel1.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Title)
                {
                    this.title1.SetActive(true);

                    // For Title rewards, the item's value is the title id. The name is shown as
                    // stored, newlines included.
                    MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(masterItemModel.value);
                    this.titleLabel1.text = masterTitleModel.name;

                    this.amountLabel1.text = string.Empty;
                }
            }
            else if (mpItemIndex == 2)
            {
                // Slot 2 repeats slot 1's handling with the second set of objects and index 1 of
                // searchTicketSlots.
                this.list2.SetActive(true);

                if (masterItemModel.type == (int)InventoryConstants.ItemType.Character)
                {
                    int iconCharacterId = masterItemModel.value;

                    this.characterImage2.spriteName = string.Empty;
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(iconCharacterId, delegate (UIAtlas atlas)
                    {
                        this.characterImage2.atlas = atlas;
                        this.characterImage2.spriteName = iconCharacterId + "_small";
                    });

                    MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(masterItemModel.value);
                    this.characterType2.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

                    this.amountLabel2.text = string.Empty;
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Crystal)
                {
                    this.crystal2.SetActive(true);
                    this.amountLabel2.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Energy)
                {
                    this.point2.SetActive(true);
                    this.amountLabel2.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.ItemCategory)
                {
                    this.marker2.SetActive(true);
                    this.amountLabel2.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.SearchTicket)
                {
                    this.searchTicketImage2.mainTexture = null;
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(masterItemModel.value, delegate (Texture texture)
                    {
                        this.searchTicketImage2.mainTexture = texture;
                    });

                    this.searchTicket2.SetActive(true);
                    this.searchTicketSlots[1] = true;
                    this.amountLabel2.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Title)
                {
                    this.title2.SetActive(true);

                    MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(masterItemModel.value);
                    this.titleLabel2.text = masterTitleModel.name;

                    this.amountLabel2.text = string.Empty;
                }
            }
            else if (mpItemIndex == 3)
            {
                // Slot 3 repeats the same handling with the third set of objects and index 2 of
                // searchTicketSlots.
                this.list3.SetActive(true);

                if (masterItemModel.type == (int)InventoryConstants.ItemType.Character)
                {
                    int iconCharacterId = masterItemModel.value;

                    this.characterImage3.spriteName = string.Empty;
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(iconCharacterId, delegate (UIAtlas atlas)
                    {
                        this.characterImage3.atlas = atlas;
                        this.characterImage3.spriteName = iconCharacterId + "_small";
                    });

                    MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(masterItemModel.value);
                    this.characterType3.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

                    this.amountLabel3.text = string.Empty;
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Crystal)
                {
                    this.crystal3.SetActive(true);
                    this.amountLabel3.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Energy)
                {
                    this.point3.SetActive(true);
                    this.amountLabel3.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.ItemCategory)
                {
                    this.marker3.SetActive(true);
                    this.amountLabel3.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.SearchTicket)
                {
                    this.searchTicketImage3.mainTexture = null;
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(masterItemModel.value, delegate (Texture texture)
                    {
                        this.searchTicketImage3.mainTexture = texture;
                    });

                    this.searchTicket3.SetActive(true);
                    this.searchTicketSlots[2] = true;
                    this.amountLabel3.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Title)
                {
                    this.title3.SetActive(true);

                    MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(masterItemModel.value);
                    this.titleLabel3.text = masterTitleModel.name;

                    this.amountLabel3.text = string.Empty;
                }
            }
            else if (mpItemIndex == 4)
            {
                // Slot 4 repeats the same handling with the fourth set of objects and index 3 of
                // searchTicketSlots.
                this.list4.SetActive(true);

                if (masterItemModel.type == (int)InventoryConstants.ItemType.Character)
                {
                    int iconCharacterId = masterItemModel.value;

                    this.characterImage4.spriteName = string.Empty;
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(iconCharacterId, delegate (UIAtlas atlas)
                    {
                        this.characterImage4.atlas = atlas;
                        this.characterImage4.spriteName = iconCharacterId + "_small";
                    });

                    MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(masterItemModel.value);
                    this.characterType4.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

                    this.amountLabel4.text = string.Empty;
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Crystal)
                {
                    this.crystal4.SetActive(true);
                    this.amountLabel4.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Energy)
                {
                    this.point4.SetActive(true);
                    this.amountLabel4.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.ItemCategory)
                {
                    this.marker4.SetActive(true);
                    this.amountLabel4.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.SearchTicket)
                {
                    this.searchTicketImage4.mainTexture = null;
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(masterItemModel.value, delegate (Texture texture)
                    {
                        this.searchTicketImage4.mainTexture = texture;
                    });

                    this.searchTicket4.SetActive(true);
                    this.searchTicketSlots[3] = true;
                    this.amountLabel4.text = "× " + masterItemModel.amount.ToString();
                }
                else if (masterItemModel.type == (int)InventoryConstants.ItemType.Title)
                {
                    this.title4.SetActive(true);

                    MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(masterItemModel.value);
                    this.titleLabel4.text = masterTitleModel.name;

                    this.amountLabel4.text = string.Empty;
                }
            }

            // Advanced after every item, handled or not, so the slot number always equals the
            // item's one-based position in itemIds.
            mpItemIndex++;
        }
    }
    
    /// <summary>
    /// Records where the press began, in screen pixels from Input.mousePosition. PressEndEvent
    /// compares against this, so it must run first for each press.
    /// </summary>
    public void PressStartEvent()
    {
        this.position = Input.mousePosition;
    }

    /// <summary>
    /// Treats the release as a tap on a slot only when two conditions hold. The pointer must have
    /// moved less than 25 pixels since PressStartEvent, and it must be within 25 pixels of a slot's
    /// screen position.
    /// </summary>
    public void PressEndEvent()
    {
        float distance = Vector3.Distance(this.position, Input.mousePosition);

        // Slot root positions are projected into screen space with Camera.main so they can be
        // compared with the pointer. Hidden slots are measured too.
        float distance1 = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list1.transform.position), Input.mousePosition);
        float distance2 = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list2.transform.position), Input.mousePosition);
        float distance3 = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list3.transform.position), Input.mousePosition);
        float distance4 = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list4.transform.position), Input.mousePosition);

        // For example, pressing at (100, 200) and releasing at (110, 200) gives 10, which counts
        // as a tap. A move of 40 pixels opens nothing.
        if (distance < 25)
        {
            // Slots are checked in order from 1 to 4, and only the first within 25 pixels is
            // opened. Where two slot centers are close, the lower slot number wins.
            if (distance1 < 25)
            {
                this.item1PressEvent();
            }
            else if (distance2 < 25)
            {
                this.item2PressEvent();
            }
            else if (distance3 < 25)
            {
                this.item3PressEvent();
            }
            else if (distance4 < 25)
            {
                this.item4PressEvent();
            }
        }
    }

    /// <summary>
    /// Opens the detail dialog for the first reward. It walks itemIds counting from 1 and acts only
    /// at the matching position. With an empty list the loop never runs and no dialog opens.
    /// </summary>
    private void item1PressEvent()
    {
        int mpItemIndex = 1;
        foreach (int itemId in this.masterRankingRewardPointModel.itemIds)
        {
            if (mpItemIndex == 1)
            {
                // The dialog prefab is loaded from Resources and parented to this row. Setting
                // transform.parent directly keeps the object's world position.
                GameObject detailPrefab = Instantiate(Resources.Load("UIDialogItemDetail")) as GameObject;
                detailPrefab.transform.parent = gameObject.transform;

                MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(itemId);
                // Assigned after Instantiate returns, so the new dialog's Awake and OnEnable have
                // already run without this model. Only code from Start onward sees it.
                SingletonMonoBehaviour<StateDialogItemDetail>.Instance.masterItemModel = masterItemModel;
            }

            mpItemIndex++;
        }
    }

    /// <summary>
    /// Same walk for the second reward. If itemIds has fewer than two entries, for example after a
    /// tap near a hidden list2, no dialog opens.
    /// </summary>
    private void item2PressEvent()
    {
        int mpItemIndex = 1;
        foreach (int itemId in this.masterRankingRewardPointModel.itemIds)
        {
            if (mpItemIndex == 2)
            {
                GameObject detailPrefab = Instantiate(Resources.Load("UIDialogItemDetail")) as GameObject;
                detailPrefab.transform.parent = gameObject.transform;

                MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(itemId);
                SingletonMonoBehaviour<StateDialogItemDetail>.Instance.masterItemModel = masterItemModel;
            }

            mpItemIndex++;
        }
    }

    /// <summary>
    /// Same walk for the third reward. It opens nothing when itemIds has fewer than three entries.
    /// </summary>
    private void item3PressEvent()
    {
        int mpItemIndex = 1;
        foreach (int itemId in this.masterRankingRewardPointModel.itemIds)
        {
            if (mpItemIndex == 3)
            {
                GameObject detailPrefab = Instantiate(Resources.Load("UIDialogItemDetail")) as GameObject;
                detailPrefab.transform.parent = gameObject.transform;

                MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(itemId);
                SingletonMonoBehaviour<StateDialogItemDetail>.Instance.masterItemModel = masterItemModel;
            }

            mpItemIndex++;
        }
    }

    /// <summary>
    /// Same walk for the fourth reward. It opens nothing when itemIds has fewer than four entries.
    /// </summary>
    private void item4PressEvent()
    {
        int mpItemIndex = 1;
        foreach (int itemId in this.masterRankingRewardPointModel.itemIds)
        {
            if (mpItemIndex == 4)
            {
                GameObject detailPrefab = Instantiate(Resources.Load("UIDialogItemDetail")) as GameObject;
                detailPrefab.transform.parent = gameObject.transform;

                MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(itemId);
                SingletonMonoBehaviour<StateDialogItemDetail>.Instance.masterItemModel = masterItemModel;
            }

            mpItemIndex++;
        }
    }
}
