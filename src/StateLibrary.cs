/*
 * Shows a paged collection of every master character, six per page, in a popup. Start loads all
 * master characters and draws page 1 through SetCharacters. If a pending mission reward is a
 * title, Start also opens a reward dialog. Horizontal swipes and the arrow buttons change page and
 * start slide animations. Tapping a slot opens a StateLibraryDetail popup, but only for characters
 * in the user's history. That popup later sets gotHeartCharacterId, and Update then shows a title
 * dialog once. The onPress flag blocks a second detail popup until a dialog or detail callback
 * clears it.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class StateLibrary : SingletonMonoBehaviour<StateLibrary> {
    [SerializeField]
    public Animation animations;

    [SerializeField]
    private UILabel pageLabel;

    [SerializeField]
    private GameObject leftArrow;

    [SerializeField]
    private GameObject rightArrow;

    [SerializeField]
    private GameObject listObjects;

    [SerializeField]
    private GameObject list1;

    [SerializeField]
    private GameObject list2;

    [SerializeField]
    private GameObject list3;

    [SerializeField]
    private GameObject list4;

    [SerializeField]
    private GameObject list5;

    [SerializeField]
    private GameObject list6;

    [SerializeField]
    private UISprite characterImage1;

    [SerializeField]
    private UISprite characterImage2;

    [SerializeField]
    private UISprite characterImage3;

    [SerializeField]
    private UISprite characterImage4;

    [SerializeField]
    private UISprite characterImage5;

    [SerializeField]
    private UISprite characterImage6;

    [SerializeField]
    private UISprite characterType1;

    [SerializeField]
    private UISprite characterType2;

    [SerializeField]
    private UISprite characterType3;

    [SerializeField]
    private UISprite characterType4;

    [SerializeField]
    private UISprite characterType5;

    [SerializeField]
    private UISprite characterType6;

    [SerializeField]
    private UILabel number1;

    [SerializeField]
    private UILabel number2;

    [SerializeField]
    private UILabel number3;

    [SerializeField]
    private UILabel number4;

    [SerializeField]
    private UILabel number5;

    [SerializeField]
    private UILabel number6;

    [SerializeField]
    private UILabel nameLabel1;

    [SerializeField]
    private UILabel nameLabel2;

    [SerializeField]
    private UILabel nameLabel3;

    [SerializeField]
    private UILabel nameLabel4;

    [SerializeField]
    private UILabel nameLabel5;

    [SerializeField]
    private UILabel nameLabel6;

    /// <summary>
    /// Every master character keyed by id, taken once in Start; its Values order decides which
    /// characters land on which page.
    /// </summary>
    private Dictionary<int, Garveto.MasterCharacterListModel.MasterCharacterModel> masterCharacterListModel;

    /// <summary>
    /// The model now shown in each of the six slots, read by the List buttons and by the asset
    /// download callbacks.
    /// </summary>
    private Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel1;
    private Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel2;
    private Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel3;
    private Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel4;
    private Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel5;
    private Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel6;

    /// <summary>
    /// One-based page number, changed only by the Left and Right button events.
    /// </summary>
    private int page = 1;
    private int listCount = 6;

    /// <summary>
    /// Whether the mouse button was down last frame, so a press and its release each count once.
    /// </summary>
    private bool touchFlag = false;
    private float positionX = 0;
    /// <summary>
    /// Minimum horizontal drag, in screen pixels, that counts as a swipe.
    /// </summary>
    private float slideDistance = 50f;

    /// <summary>
    /// Set from outside when the user earns a character's reward; any non-zero value makes the next
    /// Update open the reward dialog.
    /// </summary>
    public int gotHeartCharacterId = 0;

    /// <summary>
    /// Set while a detail popup or reward dialog from this screen is open, so taps cannot open
    /// another one.
    /// </summary>
    private bool onPress = false;

    //--------------------------------UnityMethod-----------------------------

    public void Awake() {
        // A second copy of this singleton destroys itself, which keeps Instance pointing at the
        // first popup.
        if (this != SingletonMonoBehaviour<StateLibrary>.Instance) {
            Destroy(gameObject);
            return;
        }
    }

    void Start() {
        masterCharacterListModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.GetAll();
        page = 1;
        listCount = 6;
        SetCharacters();
        // A missionId of 0 means no reward is stored, so the dialog is skipped.
        if (SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.stockMasterMissionModel.missionId != 0) {
            Garveto.MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<Garveto.MasterItemListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.stockMasterMissionModel.itemId);
            // Only item type 6 opens a dialog; its value is used as a title id.
            if (masterItemModel.type == 6) {
                Garveto.MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<Garveto.MasterTitleListModel>.Instance.Get(masterItemModel.value);
                Instantiate(Resources.Load("UIDialogGet"));
                SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = masterTitleModel.description + "\nのしょうごうを手に入れた！";
                SingletonMonoBehaviour<StateDialogGet>.Instance.title.SetActive(true);
                SingletonMonoBehaviour<StateDialogGet>.Instance.titleLabel.text = masterTitleModel.name;
                SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = string.Empty;
                SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate {
                    // Replacing the stored mission with a fresh model clears the reward once the
                    // dialog closes, so it is not shown again.
                    SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.stockMasterMissionModel = new Garveto.MasterMissionListModel.MasterMissionModel();
                };
            }
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
    }

    void Update() {
        // Remembers where the press began, for the swipe check on release.
        if (Input.GetMouseButton(0) && !touchFlag) {
            touchFlag = true;
            positionX = Input.mousePosition.x;
        }
        if (!Input.GetMouseButton(0) && touchFlag) {
            touchFlag = false;
            // A drag to the right larger than slideDistance goes back a page, but only when the
            // left arrow is visible, so page never drops below 1.
            if (slideDistance < Input.mousePosition.x - positionX && leftArrow.activeSelf) {
                LeftButtonEvent();
            }
            // A drag to the left larger than slideDistance goes forward a page, gated on the right
            // arrow so the last page is never passed.
            if (slideDistance < positionX - Input.mousePosition.x && rightArrow.activeSelf) {
                RightButtonEvent();
            }
        }

        // Checked every frame so a reward reported while the detail popup is open shows up as soon
        // as it is set.
        if (gotHeartCharacterId != 0) {
            setGetHeart();
        }
    }

    //--------------------------------PublicMethod-----------------------------

    public void SetCharacters() {
        // Hides and blanks every slot first, so slots with no character on a short last page stay
        // empty.
        list1.SetActive(false);
        list2.SetActive(false);
        list3.SetActive(false);
        list4.SetActive(false);
        list5.SetActive(false);
        list6.SetActive(false);
        characterImage1.spriteName = string.Empty;
        characterType1.spriteName = string.Empty;
        characterImage2.spriteName = string.Empty;
        characterType2.spriteName = string.Empty;
        characterImage3.spriteName = string.Empty;
        characterType3.spriteName = string.Empty;
        characterImage4.spriteName = string.Empty;
        characterType4.spriteName = string.Empty;
        characterImage5.spriteName = string.Empty;
        characterType5.spriteName = string.Empty;
        characterImage6.spriteName = string.Empty;
        characterType6.spriteName = string.Empty;
        // Both operands are ints, so this is integer division. For example, 14 characters give
        // maxPage 2 and remainCount 2, and the label reads "page / 3". With 12 characters the
        // label reads "page / 2".
        int maxPage = Mathf.FloorToInt(masterCharacterListModel.Count / listCount);
        int remainCount = Mathf.FloorToInt(masterCharacterListModel.Count % listCount);
        if (remainCount == 0) {
            pageLabel.text = page + " / " + maxPage;
        } else {
            pageLabel.text = page + " / " + (maxPage + 1);
        }

        int num = 0;
        // num counts every character in enumeration order. A character goes on page num /
        // listCount + 1 and in slot num % listCount + 1. On page 2, num 6 to 11 fill slots 1 to 6.
        foreach (Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel in masterCharacterListModel.Values) {
            if (num / listCount == (page - 1) && num % listCount == 0) {
                list1.SetActive(true);
                masterCharacterModel1 = masterCharacterModel;
                characterImage1.spriteName = string.Empty;
                // The download callback reads the masterCharacterModel1 field when it runs, so it
                // shows whichever model that slot holds at that moment.
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel1.characterId, delegate (UIAtlas atlas) {
                    characterImage1.atlas = atlas;
                    characterImage1.spriteName = masterCharacterModel1.characterId + "_small";
                });
                characterType1.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
                number1.text = "No." + masterCharacterModel.characterId;
                // A history entry with characterId 0 means the character is not in the user's
                // history. It is drawn as a black silhouette with a hidden name, and setDetail
                // refuses to open it.
                if (SingletonMonoBehaviour<Garveto.UserCharacterHistoryListModel>.Instance.Get(masterCharacterModel.characterId).characterId != 0) {
                    characterImage1.color = new Color(1f, 1f, 1f);
                    characterType1.color = new Color(1f, 1f, 1f);
                    nameLabel1.text = masterCharacterModel.name;
                } else {
                    characterImage1.color = new Color(0f, 0f, 0f);
                    characterType1.color = new Color(0f, 0f, 0f);
                    nameLabel1.text = "？？？";
                }
            }
            if (num / listCount == (page - 1) && num % listCount == 1) {
                masterCharacterModel2 = masterCharacterModel;
                list2.SetActive(true);
                characterImage2.spriteName = string.Empty;
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel2.characterId, delegate (UIAtlas atlas) {
                    characterImage2.atlas = atlas;
                    characterImage2.spriteName = masterCharacterModel2.characterId + "_small";
                });
                characterType2.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
                number2.text = "No." + masterCharacterModel.characterId;
                if (SingletonMonoBehaviour<Garveto.UserCharacterHistoryListModel>.Instance.Get(masterCharacterModel.characterId).characterId != 0) {
                    characterImage2.color = new Color(1f, 1f, 1f);
                    characterType2.color = new Color(1f, 1f, 1f);
                    nameLabel2.text = masterCharacterModel.name;
                } else {
                    characterImage2.color = new Color(0f, 0f, 0f);
                    characterType2.color = new Color(0f, 0f, 0f);
                    nameLabel2.text = "？？？";
                }
            }
            if (num / listCount == (page - 1) && num % listCount == 2) {
                masterCharacterModel3 = masterCharacterModel;
                list3.SetActive(true);
                characterImage3.spriteName = string.Empty;
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel3.characterId, delegate (UIAtlas atlas) {
                    characterImage3.atlas = atlas;
                    characterImage3.spriteName = masterCharacterModel3.characterId + "_small";
                });
                characterType3.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
                number3.text = "No." + masterCharacterModel.characterId;
                if (SingletonMonoBehaviour<Garveto.UserCharacterHistoryListModel>.Instance.Get(masterCharacterModel.characterId).characterId != 0) {
                    characterImage3.color = new Color(1f, 1f, 1f);
                    characterType3.color = new Color(1f, 1f, 1f);
                    nameLabel3.text = masterCharacterModel.name;
                } else {
                    characterImage3.color = new Color(0f, 0f, 0f);
                    characterType3.color = new Color(0f, 0f, 0f);
                    nameLabel3.text = "？？？";
                }
            }
            if (num / listCount == (page - 1) && num % listCount == 3) {
                masterCharacterModel4 = masterCharacterModel;
                list4.SetActive(true);
                characterImage4.spriteName = string.Empty;
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel4.characterId, delegate (UIAtlas atlas) {
                    characterImage4.atlas = atlas;
                    characterImage4.spriteName = masterCharacterModel4.characterId + "_small";
                });
                characterType4.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
                number4.text = "No." + masterCharacterModel.characterId;
                if (SingletonMonoBehaviour<Garveto.UserCharacterHistoryListModel>.Instance.Get(masterCharacterModel.characterId).characterId != 0) {
                    characterImage4.color = new Color(1f, 1f, 1f);
                    characterType4.color = new Color(1f, 1f, 1f);
                    nameLabel4.text = masterCharacterModel.name;
                } else {
                    characterImage4.color = new Color(0f, 0f, 0f);
                    characterType4.color = new Color(0f, 0f, 0f);
                    nameLabel4.text = "？？？";
                }
            }
            if (num / listCount == (page - 1) && num % listCount == 4) {
                masterCharacterModel5 = masterCharacterModel;
                list5.SetActive(true);
                characterImage5.spriteName = string.Empty;
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel5.characterId, delegate (UIAtlas atlas) {
                    characterImage5.atlas = atlas;
                    characterImage5.spriteName = masterCharacterModel5.characterId + "_small";
                });
                characterType5.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
                number5.text = "No." + masterCharacterModel.characterId;
                if (SingletonMonoBehaviour<Garveto.UserCharacterHistoryListModel>.Instance.Get(masterCharacterModel.characterId).characterId != 0) {
                    characterImage5.color = new Color(1f, 1f, 1f);
                    characterType5.color = new Color(1f, 1f, 1f);
                    nameLabel5.text = masterCharacterModel.name;
                } else {
                    characterImage5.color = new Color(0f, 0f, 0f);
                    characterType5.color = new Color(0f, 0f, 0f);
                    nameLabel5.text = "？？？";
                }
            }
            if (num / listCount == (page - 1) && num % listCount == 5) {
                masterCharacterModel6 = masterCharacterModel;
                list6.SetActive(true);
                characterImage6.spriteName = string.Empty;
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel6.characterId, delegate (UIAtlas atlas) {
                    characterImage6.atlas = atlas;
                    characterImage6.spriteName = masterCharacterModel6.characterId + "_small";
                });
                characterType6.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
                number6.text = "No." + masterCharacterModel.characterId;
                if (SingletonMonoBehaviour<Garveto.UserCharacterHistoryListModel>.Instance.Get(masterCharacterModel.characterId).characterId != 0) {
                    characterImage6.color = new Color(1f, 1f, 1f);
                    characterType6.color = new Color(1f, 1f, 1f);
                    nameLabel6.text = masterCharacterModel.name;
                } else {
                    characterImage6.color = new Color(0f, 0f, 0f);
                    characterType6.color = new Color(0f, 0f, 0f);
                    nameLabel6.text = "？？？";
                }
            }
            num++;
        }

        // The left arrow is hidden only on page 1. This also stops swipes, since Update checks
        // whether the arrow is active.
        if (page == 1) {
            leftArrow.SetActive(false);
        } else {
            leftArrow.SetActive(true);
        }
        // This hides the right arrow on the last page. With 12 characters, page 2 matches the
        // first branch (12 / 6 == 2 and the remainder is 0). With 14 characters, page 3 matches
        // the second branch (14 / 6 = 2 < 3 and the remainder is 2). Page 2 of 14 falls through
        // and keeps the arrow.
        if ((masterCharacterListModel.Count / listCount) == page && (masterCharacterListModel.Count % listCount) == 0) {
            rightArrow.SetActive(false);
        } else if ((masterCharacterListModel.Count / listCount) < page && (masterCharacterListModel.Count % listCount) != 0) {
            rightArrow.SetActive(false);
        } else {
            rightArrow.SetActive(true);
        }
    }

    //--------------------------------ButtonEvent-----------------------------

    public void LeftButtonEvent() {
        // Ignored while a slide or popup animation runs, so one swipe cannot change page twice.
        if (animations.isPlaying) {
            return;
        }
        // No page turns while a reward dialog exists.
        if (SingletonMonoBehaviour<StateDialogGet>.Instance != null) {
            return;
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
        // Changes page and starts the animation without calling SetCharacters itself.
        page--;
        animations.PlayQueued("LibrarySelectLeftStart", QueueMode.PlayNow);
    }

    //--------------------------------AnimationEvent-----------------------------

    public void LibrarySelectLeftEndEvent() {
        animations.PlayQueued("LibrarySelectLeftEnd", QueueMode.PlayNow);
        // Frees atlases no longer referenced after the page's sprites were replaced.
        Resources.UnloadUnusedAssets();
    }

    //--------------------------------ButtonEvent-----------------------------

    public void RightButtonEvent() {
        if (animations.isPlaying) {
            return;
        }
        if (SingletonMonoBehaviour<StateDialogGet>.Instance != null) {
            return;
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
        // Same guards and flow as LeftButtonEvent, moving one page forward.
        page++;
        animations.PlayQueued("LibrarySelectRightStart", QueueMode.PlayNow);
    }

    //--------------------------------AnimationEvent-----------------------------

    public void LibrarySelectRightEndEvent() {
        animations.PlayQueued("LibrarySelectRightEnd", QueueMode.PlayNow);
        Resources.UnloadUnusedAssets();
    }

    //--------------------------------AnimationEvent-----------------------------

    public void MoveEndEvent() {
        // Puts the list container back at x 0 and z 0, keeping its y, after a slide has moved it.
        Vector3 vector3 = new Vector3(0f, listObjects.transform.localPosition.y, 0f);
        listObjects.transform.localPosition = vector3;
    }

    //--------------------------------ButtonEvent-----------------------------

    public void List1ButtonEvent() {
        // The slot buttons do nothing during animations, so a model from the outgoing page is not
        // opened mid-slide.
        if (animations.isPlaying) {
            return;
        }
        setDetail(masterCharacterModel1);
    }

    public void List2ButtonEvent() {
        if (animations.isPlaying) {
            return;
        }
        setDetail(masterCharacterModel2);
    }

    public void List3ButtonEvent() {
        if (animations.isPlaying) {
            return;
        }
        setDetail(masterCharacterModel3);
    }

    public void List4ButtonEvent() {
        if (animations.isPlaying) {
            return;
        }
        setDetail(masterCharacterModel4);
    }

    public void List5ButtonEvent() {
        if (animations.isPlaying) {
            return;
        }
        setDetail(masterCharacterModel5);
    }

    public void List6ButtonEvent() {
        if (animations.isPlaying) {
            return;
        }
        setDetail(masterCharacterModel6);
    }

    private void setDetail(Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel) {
        // Returns at once while a detail popup or reward dialog from this screen is still open.
        if (onPress) {
            return;
        }
        onPress = true;
        // Characters not in the user's history only play a failure sound. onPress is released here
        // because no popup will release it.
        if (SingletonMonoBehaviour<Garveto.UserCharacterHistoryListModel>.Instance.Get(masterCharacterModel.characterId).characterId == 0) {
            SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("failure");
            onPress = false;
            return;
        }

        // Instantiating the prefab creates the detail singleton that the next lines configure. It
        // must receive its model here, before its Start runs and reads it.
        Instantiate(Resources.Load("UILibraryDetail"));
        SingletonMonoBehaviour<StateLibraryDetail>.Instance.masterCharacterModel = masterCharacterModel;
        // The detail popup calls this when it is destroyed, which allows the next slot tap.
        SingletonMonoBehaviour<StateLibraryDetail>.Instance.callback = delegate {
            onPress = false;
        };
    }

    private void setGetHeart() {
        // The reward title's id is 1000 plus the character id.
        Garveto.MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<Garveto.MasterTitleListModel>.Instance.Get(1000 + gotHeartCharacterId);
        Instantiate(Resources.Load("UIDialogGet"));
        SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = masterTitleModel.description + "\nを手に入れた！";
        SingletonMonoBehaviour<StateDialogGet>.Instance.title.SetActive(true);
        SingletonMonoBehaviour<StateDialogGet>.Instance.titleLabel.text = masterTitleModel.name;
        SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = string.Empty;
        // Clears onPress when the dialog closes, since the detail popup may already have released
        // it.
        SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate {
            onPress = false;
        };
        // Reset right away so Update opens this dialog once.
        gotHeartCharacterId = 0;
    }

    public void OkButtonEvent() {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // Only plays the closing animation; the popup is destroyed later, in destroy.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    //--------------------------------AnimationEvent-----------------------------

    private void destroy() {
        // Destroying the popup also triggers OnDestroy below, which unloads unused assets.
        Destroy(gameObject);
    }

    //--------------------------------RemoveObject-----------------------------

    private void OnDestroy() {
        Resources.UnloadUnusedAssets();
    }
}
