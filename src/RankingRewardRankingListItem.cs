/*
 * Fills one row of the ranking reward list and opens item details for tapped rewards. Start writes
 * the rank range into rankingLabel and calls setRewards, which shows up to four reward slots from
 * masterRankingRewardRankingModel.itemIds; each slot picks one set of widgets by the item type.
 * setRewards records which slots hold a search ticket in searchTicketSlots. Update reads that
 * array when it hides or shows the ticket and character images, depending on where the row sits in
 * the scroll view. PressStartEvent stores the press position, and PressEndEvent compares it with
 * the release to pick the slot whose detail dialog opens.
 */
using UnityEngine;
using Garveto;

public class RankingRewardRankingListItem : MonoBehaviour
{
    /// <summary>
    /// Its local y plus this row's local y decides in Update whether the images are shown.
    /// </summary>
    [SerializeField]
    private GameObject scrollView;

    /// <summary>
    /// Gets the rank text built in Start, such as "4 ~ 10th".
    /// </summary>
    [SerializeField]
    private UILabel rankingLabel;

    /// <summary>
    /// Container of reward slot 1. setRewards shows it when a first item exists, and PressEndEvent
    /// uses its screen position as the tap target. list2 to list4 work the same way for slots 2 to
    /// 4.
    /// </summary>
    [SerializeField]
    private GameObject list1;

    [SerializeField]
    private GameObject list2;

    [SerializeField]
    private GameObject list3;

    [SerializeField]
    private GameObject list4;

    /// <summary>
    /// Sprite for a character reward (type 1) in slot 1, filled from a downloaded atlas with the
    /// name "&lt;id&gt;_small"; slots 2 to 4 have their own images.
    /// </summary>
    [SerializeField]
    private UISprite characterImage1;

    [SerializeField]
    private UISprite characterImage2;

    [SerializeField]
    private UISprite characterImage3;

    [SerializeField]
    private UISprite characterImage4;

    /// <summary>
    /// Frame sprite for a character reward, named "CharacterTypeFrame_" plus the character's type.
    /// </summary>
    [SerializeField]
    private UISprite characterType1;

    [SerializeField]
    private UISprite characterType2;

    [SerializeField]
    private UISprite characterType3;

    [SerializeField]
    private UISprite characterType4;

    /// <summary>
    /// Icon shown for a type 2 reward in slot 1.
    /// </summary>
    [SerializeField]
    private GameObject crystal1;

    [SerializeField]
    private GameObject crystal2;

    [SerializeField]
    private GameObject crystal3;

    [SerializeField]
    private GameObject crystal4;

    /// <summary>
    /// Icon shown for a type 3 reward in slot 1.
    /// </summary>
    [SerializeField]
    private GameObject point1;

    [SerializeField]
    private GameObject point2;

    [SerializeField]
    private GameObject point3;

    [SerializeField]
    private GameObject point4;

    /// <summary>
    /// Icon shown for a type 4 reward in slot 1.
    /// </summary>
    [SerializeField]
    private GameObject marker1;

    [SerializeField]
    private GameObject marker2;

    [SerializeField]
    private GameObject marker3;

    [SerializeField]
    private GameObject marker4;

    /// <summary>
    /// Holder shown for a type 5 search ticket reward in slot 1; Update also switches it on and
    /// off.
    /// </summary>
    [SerializeField]
    private GameObject searchTicket1;

    [SerializeField]
    private GameObject searchTicket2;

    [SerializeField]
    private GameObject searchTicket3;

    [SerializeField]
    private GameObject searchTicket4;

    /// <summary>
    /// Receives the downloaded search ticket texture for slot 1.
    /// </summary>
    [SerializeField]
    private UITexture searchTicketImage1;

    [SerializeField]
    private UITexture searchTicketImage2;

    [SerializeField]
    private UITexture searchTicketImage3;

    [SerializeField]
    private UITexture searchTicketImage4;

    /// <summary>
    /// Holder shown for a type 6 title reward in slot 1.
    /// </summary>
    [SerializeField]
    private GameObject title1;

    [SerializeField]
    private GameObject title2;

    [SerializeField]
    private GameObject title3;

    [SerializeField]
    private GameObject title4;

    /// <summary>
    /// Shows the title's name for a type 6 reward.
    /// </summary>
    [SerializeField]
    private UILabel titleLabel1;

    [SerializeField]
    private UILabel titleLabel2;

    [SerializeField]
    private UILabel titleLabel3;

    [SerializeField]
    private UILabel titleLabel4;

    /// <summary>
    /// Shows "× " plus the amount for types 2 to 5, and is emptied for types 1 and 6.
    /// </summary>
    [SerializeField]
    private UILabel amountLabel1;

    [SerializeField]
    private UILabel amountLabel2;

    [SerializeField]
    private UILabel amountLabel3;

    [SerializeField]
    private UILabel amountLabel4;

    /// <summary>
    /// Must be assigned before Start runs; rankingUpper, rankingUnder and itemIds drive all of the
    /// row's content.
    /// </summary>
    public MasterRankingRewardRankingListModel.MasterRankingRewardRankingModel masterRankingRewardRankingModel;

    /// <summary>
    /// Screen position of the last press, set by PressStartEvent and read by PressEndEvent.
    /// </summary>
    private Vector3 position;

    /// <summary>
    /// Whether each of slots 1 to 4 holds a search ticket reward. Set in setRewards.
    /// </summary>
    private bool[] searchTicketSlots = new bool[4];

    /// <summary>
    /// The suffix depends only on rankingUnder: 1, 2 and 3 give "st", "nd" and "rd", and every
    /// other value gives "th". There are three label forms. Upper 4 with under 10 gives "4 ~ 10th".
    /// Upper and under both 1 give "1st". An under of int.MaxValue marks an open range, so upper
    /// 100 gives "100th ~ ".
    /// </summary>
    private void Start()
    {
        string rankingSuffix = "th";
        if (masterRankingRewardRankingModel.rankingUnder == 1) {
            rankingSuffix = "st";
        } else if (masterRankingRewardRankingModel.rankingUnder == 2) {
            rankingSuffix = "nd";
        } else if (masterRankingRewardRankingModel.rankingUnder == 3) {
            rankingSuffix = "rd";
        }
            
        if (masterRankingRewardRankingModel.rankingUpper != masterRankingRewardRankingModel.rankingUnder) {
            if (masterRankingRewardRankingModel.rankingUnder == int.MaxValue) {
                rankingLabel.text = masterRankingRewardRankingModel.rankingUpper + rankingSuffix + " ~ ";
            } else {
                rankingLabel.text = masterRankingRewardRankingModel.rankingUpper + " ~ " + masterRankingRewardRankingModel.rankingUnder + rankingSuffix;
            }
        } else {
            rankingLabel.text = masterRankingRewardRankingModel.rankingUpper + rankingSuffix;
        }

        // Runs once, after the label is written, so the slots are filled when the row starts.
        this.setRewards();
    }
    
    private void Update()
    {
        // The row counts as visible when the scroll view's y plus the row's y lies from -350 to
        // 250. Example: a scroll y of 100 and a row y of -500 give -400, which is below -350, so
        // the ticket and character images are hidden. Inside the band, all four character images
        // are switched on, even for slots that hold no character.
        if (scrollView.transform.localPosition.y + base.gameObject.transform.localPosition.y < -350f || scrollView.transform.localPosition.y + base.gameObject.transform.localPosition.y > 250f) {
            searchTicket1.gameObject.SetActive(false);
            searchTicket2.gameObject.SetActive(false);
            searchTicket3.gameObject.SetActive(false);
            searchTicket4.gameObject.SetActive(false);
            characterImage1.gameObject.SetActive(false);
            characterImage2.gameObject.SetActive(false);
            characterImage3.gameObject.SetActive(false);
            characterImage4.gameObject.SetActive(false);
        } else {
            // Inside the band, search ticket icons are shown only in slots holding a search ticket.
            searchTicket1.gameObject.SetActive(this.searchTicketSlots[0]);
            searchTicket2.gameObject.SetActive(this.searchTicketSlots[1]);
            searchTicket3.gameObject.SetActive(this.searchTicketSlots[2]);
            searchTicket4.gameObject.SetActive(this.searchTicketSlots[3]);
            characterImage1.gameObject.SetActive(true);
            characterImage2.gameObject.SetActive(true);
            characterImage3.gameObject.SetActive(true);
            characterImage4.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Every slot widget is first switched off, and its sprites and title text are cleared. Then
    /// each item id fills the slot at its position. Only the first four ids are shown; a fifth or
    /// later id still advances the counter but matches no slot. An unknown type still shows the
    /// slot's container, with no icon and the amount label unchanged.
    /// </summary>
    private void setRewards() {
        // 初期化
        this.list1.SetActive(false);
        this.list2.SetActive(false);
        this.list3.SetActive(false);
        this.list4.SetActive(false);
        
        this.crystal1.SetActive(false);
        this.crystal2.SetActive(false);
        this.crystal3.SetActive(false);
        this.crystal4.SetActive(false);

        this.point1.SetActive(false);
        this.point2.SetActive(false);
        this.point3.SetActive(false);
        this.point4.SetActive(false);

        this.marker1.SetActive(false);
        this.marker2.SetActive(false);
        this.marker3.SetActive(false);
        this.marker4.SetActive(false);

        this.searchTicket1.SetActive(false);
        this.searchTicket2.SetActive(false);
        this.searchTicket3.SetActive(false);
        this.searchTicket4.SetActive(false);

        this.title1.SetActive(false);
        this.title2.SetActive(false);
        this.title3.SetActive(false);
        this.title4.SetActive(false);

        this.characterImage1.spriteName = string.Empty;
        this.characterType1.spriteName  = string.Empty;
        this.characterImage2.spriteName = string.Empty;
        this.characterType2.spriteName  = string.Empty;
        this.characterImage3.spriteName = string.Empty;
        this.characterType3.spriteName  = string.Empty;
        this.characterImage4.spriteName = string.Empty;
        this.characterType4.spriteName  = string.Empty;

        this.titleLabel1.text = string.Empty;
        this.titleLabel2.text = string.Empty;
        this.titleLabel3.text = string.Empty;
        this.titleLabel4.text = string.Empty;

        // One-based slot number for the current item.
        int i = 1;
        foreach(int itemId in this.masterRankingRewardRankingModel.itemIds) {            
            // Looked up by id for every item, before the slot is chosen.
            MasterItemListModel.MasterItemModel masterItemModel = MasterItemListModel.Instance.Get(itemId);

            //リスト
            if (i == 1) {
                // The container is shown before the type is checked.
                this.list1.SetActive(true);

                if (masterItemModel.type == 1) {
                    // Copied to a local declared inside the loop, so the callback uses this item's
                    // id even if it runs later; id 25 gives the sprite "25_small".
                    int characterId = masterItemModel.value;
                    this.characterImage1.spriteName = string.Empty;
                
                    // The atlas arrives through a callback, so the sprite stays blank until then.
                    AssetDownload.Instance.SetCharacterSmall (
                        characterId, 
                        (UIAtlas atlas) => {
                            this.characterImage1.atlas = atlas;
                            this.characterImage1.spriteName = characterId + "_small";
                        }
                    );

                    // Example of the frame name: character type 3 gives "CharacterTypeFrame_3".
                    MasterCharacterListModel.MasterCharacterModel masterCharacterModel = MasterCharacterListModel.Instance.Get(masterItemModel.value);
                    this.characterType1.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

                    this.amountLabel1.text = string.Empty;
                } else if(masterItemModel.type == 2) {
                    this.crystal1.SetActive(true);
                    // An amount of 300 gives "× 300".
                    this.amountLabel1.text = "× " + masterItemModel.amount.ToString();
                } else if(masterItemModel.type == 3) {
                    this.point1.SetActive(true);
                    this.amountLabel1.text = "× " + masterItemModel.amount.ToString();
                } else if(masterItemModel.type == 4) {
                    this.marker1.SetActive(true);
                    this.amountLabel1.text = "× " + masterItemModel.amount.ToString();
                } else if (masterItemModel.type == 5) {
                    // Cleared first so that no previous texture shows while the download runs.
                    this.searchTicketImage1.mainTexture = null;
                    AssetDownload.Instance.SetSearchTicket (
                        masterItemModel.value,
                        (Texture texture) => {
                            this.searchTicketImage1.mainTexture = texture;
                        }
                    );
                    this.searchTicket1.SetActive(true);
                    // Lets Update show this ticket while the row is inside the visible band.
                    this.searchTicketSlots[0] = true;
                    this.amountLabel1.text = "× " + masterItemModel.amount.ToString();
                } else if (masterItemModel.type == 6) {
                    this.title1.SetActive(true);

                    // Title rewards show the title's name and no amount.
                    MasterTitleListModel.MasterTitleModel masterTitleModel = MasterTitleListModel.Instance.Get(masterItemModel.value);
                    this.titleLabel1.text = masterTitleModel.name;

                    this.amountLabel1.text = string.Empty;
                }
                
            //リスト
            } else if (i == 2) {
                // Slot 2 repeats the slot 1 steps with its own widgets and searchTicketSlots[1].
                this.list2.SetActive(true);

                if (masterItemModel.type == 1) {
                    int characterId = masterItemModel.value;
                    this.characterImage2.spriteName = string.Empty;

                    AssetDownload.Instance.SetCharacterSmall (
                        characterId, 
                        (UIAtlas atlas) => {
                            this.characterImage2.atlas = atlas;
                            this.characterImage2.spriteName = characterId + "_small";
                        }
                    );

                    MasterCharacterListModel.MasterCharacterModel masterCharacterModel = MasterCharacterListModel.Instance.Get(masterItemModel.value);
                    this.characterType2.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

                    this.amountLabel2.text = string.Empty;
                } else if(masterItemModel.type == 2) {
                    this.crystal2.SetActive(true);
                    this.amountLabel2.text = "× " + masterItemModel.amount.ToString();
                } else if(masterItemModel.type == 3) {
                    this.point2.SetActive(true);
                    this.amountLabel2.text = "× " + masterItemModel.amount.ToString();
                } else if(masterItemModel.type == 4) {
                    this.marker2.SetActive(true);
                    this.amountLabel2.text = "× " + masterItemModel.amount.ToString();
                } else if (masterItemModel.type == 5) {
                    this.searchTicketImage2.mainTexture = null;
                    AssetDownload.Instance.SetSearchTicket (
                        masterItemModel.value,
                        (Texture texture) => {
                            this.searchTicketImage2.mainTexture = texture;
                        }
                    );
                    this.searchTicket2.SetActive(true);
                    this.searchTicketSlots[1] = true;
                    this.amountLabel2.text = "× " + masterItemModel.amount.ToString();
                } else if (masterItemModel.type == 6) {
                    this.title2.SetActive(true);

                    MasterTitleListModel.MasterTitleModel masterTitleModel = MasterTitleListModel.Instance.Get(masterItemModel.value);
                    this.titleLabel2.text = masterTitleModel.name;

                    this.amountLabel2.text = string.Empty;
                }

            //リスト
            } else if (i == 3) {
                // Slot 3 repeats the slot 1 steps with its own widgets and searchTicketSlots[2].
                this.list3.SetActive(true);

                if (masterItemModel.type == 1) {
                    int characterId = masterItemModel.value;
                    this.characterImage3.spriteName = string.Empty;

                    AssetDownload.Instance.SetCharacterSmall (
                        characterId, 
                        (UIAtlas atlas) => {
                            this.characterImage3.atlas = atlas;
                            this.characterImage3.spriteName = characterId + "_small";
                        }
                    );

                    MasterCharacterListModel.MasterCharacterModel masterCharacterModel = MasterCharacterListModel.Instance.Get(masterItemModel.value);
                    this.characterType3.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

                    this.amountLabel3.text = string.Empty;
                } else if(masterItemModel.type == 2) {
                    this.crystal3.SetActive(true);
                    this.amountLabel3.text = "× " + masterItemModel.amount.ToString();
                } else if(masterItemModel.type == 3) {
                    this.point3.SetActive(true);
                    this.amountLabel3.text = "× " + masterItemModel.amount.ToString();
                } else if(masterItemModel.type == 4) {
                    this.marker3.SetActive(true);
                    this.amountLabel3.text = "× " + masterItemModel.amount.ToString();
                } else if (masterItemModel.type == 5) {
                    this.searchTicketImage3.mainTexture = null;
                    AssetDownload.Instance.SetSearchTicket (
                        masterItemModel.value,
                        (Texture texture) => {
                            this.searchTicketImage3.mainTexture = texture;
                        }
                    );
                    this.searchTicket3.SetActive(true);
                    this.searchTicketSlots[2] = true;
                    this.amountLabel3.text = "× " + masterItemModel.amount.ToString();
                } else if (masterItemModel.type == 6) {
                    this.title3.SetActive(true);

                    MasterTitleListModel.MasterTitleModel masterTitleModel = MasterTitleListModel.Instance.Get(masterItemModel.value);
                    this.titleLabel3.text = masterTitleModel.name;

                    this.amountLabel3.text = string.Empty;
                }
                
            //リスト
            } else if (i == 4) {
                // Slot 4 repeats the slot 1 steps with its own widgets and searchTicketSlots[3].
                this.list4.SetActive(true);

                if (masterItemModel.type == 1) {
                    int characterId = masterItemModel.value;
                    this.characterImage4.spriteName = string.Empty;

                    AssetDownload.Instance.SetCharacterSmall (
                        characterId, 
                        (UIAtlas atlas) => {
                            this.characterImage4.atlas = atlas;
                            this.characterImage4.spriteName = characterId + "_small";
                        }
                    );

                    MasterCharacterListModel.MasterCharacterModel masterCharacterModel = MasterCharacterListModel.Instance.Get(masterItemModel.value);
                    this.characterType4.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

                    this.amountLabel4.text = string.Empty;
                } else if(masterItemModel.type == 2) {
                    this.crystal4.SetActive(true);
                    this.amountLabel4.text = "× " + masterItemModel.amount.ToString();
                } else if(masterItemModel.type == 3) {
                    this.point4.SetActive(true);
                    this.amountLabel4.text = "× " + masterItemModel.amount.ToString();
                } else if(masterItemModel.type == 4) {
                    this.marker4.SetActive(true);
                    this.amountLabel4.text = "× " + masterItemModel.amount.ToString();
                } else if (masterItemModel.type == 5) {
                    this.searchTicketImage4.mainTexture = null;
                    AssetDownload.Instance.SetSearchTicket (
                        masterItemModel.value,
                        (Texture texture) => {
                            this.searchTicketImage4.mainTexture = texture;
                        }
                    );
                    this.searchTicket4.SetActive(true);
                    this.searchTicketSlots[3] = true;
                    this.amountLabel4.text = "× " + masterItemModel.amount.ToString();
                } else if (masterItemModel.type == 6) {
                    this.title4.SetActive(true);

                    MasterTitleListModel.MasterTitleModel masterTitleModel = MasterTitleListModel.Instance.Get(masterItemModel.value);
                    this.titleLabel4.text = masterTitleModel.name;

                    this.amountLabel4.text = string.Empty;
                }
            }

            // Advances for every id, including those past the fourth.
            i++;
        }
    }
    
    /// <summary>
    /// Must run before PressEndEvent on the same touch; the stored position is the reference for
    /// the movement check.
    /// </summary>
    public void PressStartEvent() {
        this.position = Input.mousePosition;
    }
    
    public void PressEndEvent() {
        // A movement under 25 pixels counts as a tap rather than a scroll. For example, a press at
        // (100, 200) released at (110, 205) moves about 11.2.
        float move = Vector3.Distance(this.position, Input.mousePosition);
        
        // Distance from the release point to the screen position of each slot container.
        float list1Move = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list1.transform.position), Input.mousePosition);
        float list2Move = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list2.transform.position), Input.mousePosition);
        float list3Move = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list3.transform.position), Input.mousePosition);
        float list4Move = Vector3.Distance(Camera.main.WorldToScreenPoint(this.list4.transform.position), Input.mousePosition);

        // The slots are checked in order from 1 to 4, and the first one within 25 of the release
        // wins, so at most one dialog opens.
        if (move < 25f) {
            if(list1Move < 25f){
                this.item1PressEvent();
            } else if (list2Move < 25f) {
                this.item2PressEvent();
            } else if (list3Move < 25f) {
                this.item3PressEvent();
            } else if (list4Move < 25f) {
                this.item4PressEvent();            
            }
        }
    }
    
    /// <summary>
    /// Walks itemIds to the first entry and opens a detail dialog for it, parented to this row; if
    /// itemIds is empty, nothing opens.
    /// </summary>
    private void item1PressEvent() {
        int i = 1;
        foreach(int itemId in this.masterRankingRewardRankingModel.itemIds) {
            if (i == 1) {            
                GameObject go = Resources.Load("UIDialogItemDetail") as GameObject;
                GameObject bindItemObject = Instantiate(go) as GameObject;
                bindItemObject.transform.parent = base.gameObject.transform;

                MasterItemListModel.MasterItemModel masterItemModel = MasterItemListModel.Instance.Get(itemId);
                // The model reaches the dialog through StateDialogItemDetail.Instance right after
                // the dialog object is created.
                StateDialogItemDetail.Instance.masterItemModel = masterItemModel;
            }

            i++;
        }
    }
    
    /// <summary>
    /// Same as item1PressEvent for the second entry; with fewer than two ids nothing opens.
    /// </summary>
    private void item2PressEvent() {
        int i = 1;
        foreach(int itemId in this.masterRankingRewardRankingModel.itemIds) {            
            if( i == 2 ) {
                GameObject go = Resources.Load("UIDialogItemDetail") as GameObject;
                GameObject bindItemObject = Instantiate(go) as GameObject;
                bindItemObject.transform.parent = base.gameObject.transform;

                MasterItemListModel.MasterItemModel masterItemModel = MasterItemListModel.Instance.Get(itemId);
                StateDialogItemDetail.Instance.masterItemModel = masterItemModel;
            }

            i++;
        }
    }
    
    /// <summary>
    /// Same as item1PressEvent for the third entry; with fewer than three ids nothing opens.
    /// </summary>
    private void item3PressEvent() {
        int i = 1;
        foreach(int itemId in this.masterRankingRewardRankingModel.itemIds) {            
            if (i == 3) {
                GameObject go = Resources.Load("UIDialogItemDetail") as GameObject;
                GameObject bindItemObject = Instantiate(go) as GameObject;
                bindItemObject.transform.parent = base.gameObject.transform;

                MasterItemListModel.MasterItemModel masterItemModel = MasterItemListModel.Instance.Get(itemId);
                StateDialogItemDetail.Instance.masterItemModel = masterItemModel;
            }
            i++;
        }
    }
    
    /// <summary>
    /// Same as item1PressEvent for the fourth entry; with fewer than four ids nothing opens.
    /// </summary>
    private void item4PressEvent() {
        int i = 1;
        foreach(int itemId in this.masterRankingRewardRankingModel.itemIds) {            
            if (i == 4) {
                GameObject go = Resources.Load("UIDialogItemDetail") as GameObject;
                GameObject bindItemObject = Instantiate(go) as GameObject;
                bindItemObject.transform.parent = base.gameObject.transform;

                MasterItemListModel.MasterItemModel masterItemModel = MasterItemListModel.Instance.Get(itemId);
                StateDialogItemDetail.Instance.masterItemModel = masterItemModel;
            }
            i++;
        }
    }
}
