/*
 * Shows one reward row of a combo challenge. The row has a distance label, a stamp when the user's
 * recorded distance has reached that distance, and up to three reward slots filled from the row's
 * item ids. setRewards first hides and blanks each slot, then walks itemIds with a counter
 * starting at 1, so only the first three ids are drawn. A slot's look depends on the item's type:
 * a character sprite with its type frame, an icon with an amount, a downloaded ticket texture, or
 * a title name. PressStartEvent and PressEndEvent turn a short tap near a slot into an item detail
 * dialog.
 */
using Garveto;
using UnityEngine;

public class ComboChallengeRewardListItem : MonoBehaviour
{
  [SerializeField]
  private UILabel distanceLabel;
  [SerializeField]
  private GameObject stamp;
  [SerializeField]
  private GameObject list1;
  [SerializeField]
  private GameObject list2;
  [SerializeField]
  private GameObject list3;
  [SerializeField]
  private UISprite characterImage1;
  [SerializeField]
  private UISprite characterImage2;
  [SerializeField]
  private UISprite characterImage3;
  [SerializeField]
  private UISprite characterType1;
  [SerializeField]
  private UISprite characterType2;
  [SerializeField]
  private UISprite characterType3;
  [SerializeField]
  private GameObject crystal1;
  [SerializeField]
  private GameObject crystal2;
  [SerializeField]
  private GameObject crystal3;
  [SerializeField]
  private GameObject point1;
  [SerializeField]
  private GameObject point2;
  [SerializeField]
  private GameObject point3;
  [SerializeField]
  private GameObject marker1;
  [SerializeField]
  private GameObject marker2;
  [SerializeField]
  private GameObject marker3;
  [SerializeField]
  private GameObject title1;
  [SerializeField]
  private GameObject title2;
  [SerializeField]
  private GameObject title3;
  [SerializeField]
  private UILabel titleLabel1;
  [SerializeField]
  private UILabel titleLabel2;
  [SerializeField]
  private UILabel titleLabel3;
  [SerializeField]
  private GameObject searchTicket1;
  [SerializeField]
  private GameObject searchTicket2;
  [SerializeField]
  private GameObject searchTicket3;
  [SerializeField]
  private UITexture searchTicketImage1;
  [SerializeField]
  private UITexture searchTicketImage2;
  [SerializeField]
  private UITexture searchTicketImage3;
  [SerializeField]
  private UILabel amountLabel1;
  [SerializeField]
  private UILabel amountLabel2;
  [SerializeField]
  private UILabel amountLabel3;

  /// <summary>
  /// This must be assigned before Start, because Start, setRewards and the press handlers all read
  /// its distance and itemIds.
  /// </summary>
  public MasterComboChallengeRewardListModel.MasterComboChallengeRewardModel masterComboChallengeRewardModel;
  /// <summary>
  /// Pointer position stored by PressStartEvent and compared in PressEndEvent.
  /// </summary>
  private Vector3 position;

  private void Start()
  {
    this.distanceLabel.text = this.masterComboChallengeRewardModel.distance + " m";

    // The stamp shows when the reward distance is at or below the user's best. For example, a
    // reward at 500 with a user distance of 620 shows it, and a user distance of 480 hides it.
    this.stamp.SetActive(this.masterComboChallengeRewardModel.distance <= SingletonMonoBehaviour<StateComboChallenge>.Instance.userComboChallengeModel.distance);

    this.setRewards();
  }

  private void Update()
  {
  }

	private void setRewards()
	{
		// Every slot starts hidden and blank, and the loop turns on only what each item needs. The
		// amount labels are not cleared here, so an item type outside 1 to 6 shows its slot with
		// no icon and leaves that label unchanged.
		this.list1.SetActive (false);
		this.list2.SetActive (false);
		this.list3.SetActive (false);

    this.crystal1.SetActive(false);
    this.crystal2.SetActive(false);
    this.crystal3.SetActive(false);

    this.point1.SetActive(false);
    this.point2.SetActive(false);
    this.point3.SetActive(false);

    this.marker1.SetActive(false);
    this.marker2.SetActive(false);
    this.marker3.SetActive(false);

    this.title1.SetActive(false);
    this.title2.SetActive(false);
    this.title3.SetActive(false);

    this.searchTicket1.SetActive(false);
    this.searchTicket2.SetActive(false);
    this.searchTicket3.SetActive(false);

    this.characterImage1.spriteName = string.Empty;
    this.characterType1.spriteName = string.Empty;
    this.characterImage2.spriteName = string.Empty;
    this.characterType2.spriteName = string.Empty;
    this.characterImage3.spriteName = string.Empty;
    this.characterType3.spriteName = string.Empty;

    this.titleLabel1.text = string.Empty;
    this.titleLabel2.text = string.Empty;
    this.titleLabel3.text = string.Empty;

    int no = 1;
    // Ids beyond the third still look up their master item, but no slot matches them, so nothing
    // more is drawn.
    foreach (int itemId in this.masterComboChallengeRewardModel.itemIds) {
			MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get (itemId);

			if (no == 1) {
				this.list1.SetActive (true);
				// For type 1, value is a character id. The sprite is blanked until its atlas
				// download calls back, the type frame comes from the master character, and no
				// amount is shown.
				if (masterItemModel.type == 1) {
					int characterId = masterItemModel.value;
					this.characterImage1.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
					{
						this.characterImage1.atlas = atlas;
						this.characterImage1.spriteName = characterId + "_small";
					});

					MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (masterItemModel.value);
					this.characterType1.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
          
          this.amountLabel1.text = string.Empty;
				} else if (masterItemModel.type == 2) {
          this.crystal1.SetActive(true);
					// Types 2 to 4 each show their own icon with an amount; for example, an amount
					// of 3 reads "× 3".
					this.amountLabel1.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 3) {
          this.point1.SetActive(true);
					this.amountLabel1.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 4) {
          this.marker1.SetActive(true);
					this.amountLabel1.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 5) {
          // The texture is cleared first so that nothing old is shown before the download callback
          // sets the new ticket image.
          this.searchTicketImage1.mainTexture = null;
          SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(masterItemModel.value, (Texture texture) =>
          {
            this.searchTicketImage1.mainTexture = texture;
          });
          this.searchTicket1.SetActive(true);
					this.amountLabel1.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 6) {
          // For type 6, value is a title id, and its name replaces the amount.
          this.title1.SetActive(true);
					MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get (masterItemModel.value);
					this.titleLabel1.text = masterTitleModel.name;
          this.amountLabel1.text = string.Empty;
				}
			} else if (no == 2) {
				// Slots 2 and 3 repeat the slot 1 branches with their own fields.
				list2.SetActive (true);
				if (masterItemModel.type == 1) {
					int characterId = masterItemModel.value;
					this.characterImage2.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
					{
						this.characterImage2.atlas = atlas;
						this.characterImage2.spriteName = characterId + "_small";
					});

					MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (masterItemModel.value);
					this.characterType2.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
          
          this.amountLabel2.text = string.Empty;
				} else if (masterItemModel.type == 2) {
          this.crystal2.SetActive(true);
					this.amountLabel2.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 3) {
          this.point2.SetActive(true);
					this.amountLabel2.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 4) {
          this.marker2.SetActive(true);
					this.amountLabel2.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 5) {
          this.searchTicketImage2.mainTexture = null;
          SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(masterItemModel.value, (Texture texture) =>
          {
            this.searchTicketImage2.mainTexture = texture;
          });
          this.searchTicket2.SetActive(true);
					this.amountLabel2.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 6) {
          this.title2.SetActive(true);
					MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get (masterItemModel.value);
					this.titleLabel2.text = masterTitleModel.name;
          this.amountLabel2.text = string.Empty;
				}
			} else if (no == 3) {
				list3.SetActive (true);
				if (masterItemModel.type == 1) {
					int characterId = masterItemModel.value;
					this.characterImage3.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
					{
						this.characterImage3.atlas = atlas;
						this.characterImage3.spriteName = characterId + "_small";
					});

					MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (masterItemModel.value);
					this.characterType3.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
          
          this.amountLabel3.text = string.Empty;
				} else if (masterItemModel.type == 2) {
          this.crystal3.SetActive(true);
					this.amountLabel3.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 3) {
          this.point3.SetActive(true);
					this.amountLabel3.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 4) {
          this.marker3.SetActive(true);
					this.amountLabel3.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 5) {
          this.searchTicketImage3.mainTexture = null;
          SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(masterItemModel.value, (Texture texture) =>
          {
            this.searchTicketImage3.mainTexture = texture;
          });
          this.searchTicket3.SetActive(true);
					this.amountLabel3.text = "× " + masterItemModel.amount.ToString ();
				} else if (masterItemModel.type == 6) {
          this.title3.SetActive(true);
					MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get (masterItemModel.value);
					this.titleLabel3.text = masterTitleModel.name;
          this.amountLabel3.text = string.Empty;
				}
			}
			no++;
		}
  }

  public void PressStartEvent()
  {
    this.position = Input.mousePosition;
  }

  public void PressEndEvent()
  {
    // dis is how far the pointer moved since the press. d1 to d3 are distances from the pointer to
    // each slot's centre after Camera.main.WorldToScreenPoint. Slot positions are measured even
    // when a slot is hidden.
    float dis = Vector3.Distance(this.position, Input.mousePosition);
    float d1 = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list1.transform.position), Input.mousePosition);
    float d2 = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list2.transform.position), Input.mousePosition);
    float d3 = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list3.transform.position), Input.mousePosition);

    // A slot opens only if the pointer moved less than 25 and ended within 25 of that slot's
    // centre. Slots are tested in order 1, 2, 3, so the lowest matching slot wins. For example, a
    // press at (300,400) and a release at (305,402) give a movement of about 5.4; a slot 2 centre
    // at (310,410) lies about 9.4 away, so slot 2 opens.
    if (dis < 25.0f) {
      if (d1 < 25.0f) {
        this.item1PressEvent();
      } else if (d2 < 25.0f) {
        this.item2PressEvent();
      } else if (d3 < 25.0f) {
        this.item3PressEvent();
      }
    }
  }

  /// <summary>
  /// This walks itemIds to the first entry, instantiates the detail dialog under this row, then
  /// passes it that item's master model. With no ids, nothing opens.
  /// </summary>
  private void item1PressEvent()
  {
    int no = 1;
    foreach (int itemId in this.masterComboChallengeRewardModel.itemIds) {
      if (no == 1) {
        GameObject modal = Instantiate(Resources.Load("UIDialogItemDetail")) as GameObject;
        modal.transform.parent = this.gameObject.transform;
        MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(itemId);
        SingletonMonoBehaviour<StateDialogItemDetail>.Instance.masterItemModel = masterItemModel;
      }
      no++;
    }
  }

  /// <summary>
  /// This is the same as the first slot, for the second id.
  /// </summary>
  private void item2PressEvent()
  {
    int no = 1;
    foreach (int itemId in this.masterComboChallengeRewardModel.itemIds) {
      if (no == 2) {
        GameObject modal = Instantiate(Resources.Load("UIDialogItemDetail")) as GameObject;
        modal.transform.parent = this.gameObject.transform;
        MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(itemId);
        SingletonMonoBehaviour<StateDialogItemDetail>.Instance.masterItemModel = masterItemModel;
      }
      no++;
    }
  }

  /// <summary>
  /// This is the same as the first slot, for the third id. With fewer than three ids, nothing
  /// opens.
  /// </summary>
  private void item3PressEvent()
  {
    int no = 1;
    foreach (int itemId in this.masterComboChallengeRewardModel.itemIds) {
      if (no == 3) {
        GameObject modal = Instantiate(Resources.Load("UIDialogItemDetail")) as GameObject;
        modal.transform.parent = this.gameObject.transform;
        MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(itemId);
        SingletonMonoBehaviour<StateDialogItemDetail>.Instance.masterItemModel = masterItemModel;
      }
      no++;
    }
  }
}
