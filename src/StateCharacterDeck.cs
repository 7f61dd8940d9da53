/*
 * Drives the team-formation screen, where the player edits five teams of four character slots each
 * and saves them. Start loads the working deck copies and the map's selected deck, then
 * setSelectDeck and setDeck paint the current team: summed stats, per-type attack totals,
 * portraits, type frames and skill countdowns. Update turns horizontal swipes into the same
 * previous and next deck steps as the arrow buttons, and turns a long hold on a slot into a
 * character info popup. The OK button checks every team against the rank-based cost cap before
 * connect posts all five teams to the server. onButtonPress is shared by every button handler to
 * block a second action until a dialog callback or the save response clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StateCharacterDeck : SingletonMonoBehaviour<StateCharacterDeck>
{
    /// <summary>
    /// Root whose Animation plays the slide clips on a deck change; LeftButtonEvent and
    /// RightButtonEvent ignore input while it is still playing.
    /// </summary>
    [SerializeField] GameObject deck;
    /// <summary>
    /// Marker moved along x to show which of the five teams is selected; setSelectDeck sets its
    /// position.
    /// </summary>
    [SerializeField] GameObject selectDeck;
    /// <summary>
    /// Shows the "team N / 5" caption for the selected deck.
    /// </summary>
    [SerializeField] UILabel deckLabel;
    [SerializeField] UILabel hpLabel;
    [SerializeField] UILabel costLabel;
    [SerializeField] UILabel timeLabel;
    [SerializeField] UILabel healLabel;
    [SerializeField] UILabel hiLabel;
    [SerializeField] UILabel mizuLabel;
    [SerializeField] UILabel kusaLabel;
    [SerializeField] UILabel kaminariLabel;
    [SerializeField] UILabel yamiLabel;
    [SerializeField] UILabel seiLabel;
    /// <summary>
    /// The four image, type-frame and skill-count fields below are per-slot widgets, numbered 1 to
    /// 4 in the same order as the deck's stockId1 to stockId4.
    /// </summary>
    [SerializeField] UISprite characterImage1;
    [SerializeField] UISprite characterImage2;
    [SerializeField] UISprite characterImage3;
    [SerializeField] UISprite characterImage4;
    [SerializeField] UISprite characterType1;
    [SerializeField] UISprite characterType2;
    [SerializeField] UISprite characterType3;
    [SerializeField] UISprite characterType4;
    [SerializeField] UILabel skillCountLabel1;
    [SerializeField] UILabel skillCountLabel2;
    [SerializeField] UILabel skillCountLabel3;
    [SerializeField] UILabel skillCountLabel4;

    /// <summary>
    /// Working map record read in Start; its deckId is the selected team and its rank sets the cost
    /// cap. Every change is written back through SetTmpForDeck in setSelectDeck.
    /// </summary>
    private Garveto.UserMapModel.MapModel userMapModel;

    /// <summary>
    /// Owned-character records for the four slots of the shown team, refreshed by setDeck;
    /// setCharacterInfo reads their stockId for the long-tap popup.
    /// </summary>
    private Garveto.UserCharacterListModel.UserCharacterModel characterModel1;
    private Garveto.UserCharacterListModel.UserCharacterModel characterModel2;
    private Garveto.UserCharacterListModel.UserCharacterModel characterModel3;
    private Garveto.UserCharacterListModel.UserCharacterModel characterModel4;

    /// <summary>
    /// Minimum horizontal travel in screen pixels between press and release that counts as a swipe;
    /// the comparison is strict, so a travel of exactly 50 does nothing.
    /// </summary>
    private float slideDistance = 50f;
    private float time = 0f;
    /// <summary>
    /// True while a slot is held (set by OnPress1 to OnPress4); Update adds frame time to the time
    /// field while it is set.
    /// </summary>
    private bool onPress = false;
    /// <summary>
    /// Set once the long-tap popup has opened, so it opens only once per hold; it also stops the
    /// slot buttons from opening the character list until the popup callback clears it.
    /// </summary>
    private bool longTap = false;
    /// <summary>
    /// Edge detector for the mouse button so Update records the press position once and handles the
    /// release once.
    /// </summary>
    private bool touchFlag = false;
    /// <summary>
    /// Screen x where the current press began, compared with the release x to decide the swipe
    /// direction.
    /// </summary>
    private float positionX = 0f;
    /// <summary>
    /// Shared guard for the button handlers; once set, further button presses are ignored until a
    /// callback resets it or the scene changes.
    /// </summary>
    private bool onButtonPress = false;

    /// <summary>
    /// Keeps a single instance: any duplicate that is not the registered singleton destroys its own
    /// GameObject.
    /// </summary>
    public void Awake()
    {
        if (this != Instance) {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Screen setup: show the header and footer, set the title text, reset the character list sort,
    /// prepare the working deck copies, then paint the selected team.
    /// </summary>
    void Start()
    {
        GameController gameController = SingletonMonoBehaviour<GameController>.Instance;
        gameController.setHeaderObject(true);
        gameController.setFooterObject(true);

        StateHeader stateHeader = SingletonMonoBehaviour<StateHeader>.Instance;
        stateHeader.topBarLabel.text = "おでかけにいくチームを編成しよう";

        // Sort mode 0 is also set again after a successful save in connect.
        SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetSortUserCharacterListModel(0);

        // When resetFlag is set, SetTmpAll is called to prepare the working copies of all decks.
        // Otherwise the flag is set here, so the next entry to this screen will call it.
        if (SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.resetFlag) {
            SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.SetTmpAll();
        }
        else {
            SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.resetFlag = true;
        }

        // The working map record must be loaded before setSelectDeck and setDeck, which both read
        // its deckId.
        userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.GetTmpForDeck();

        setSelectDeck();
        setDeck();
    }
	
	/// <summary>
	/// Per-frame input polling for swipes and long taps, which the UI buttons do not report.
	/// </summary>
	void Update()
    {
        // Press edge: record where the finger or mouse went down, once per press.
        if (Input.GetMouseButton(0) && !touchFlag) {
            touchFlag = true;
            positionX = Input.mousePosition.x;
        }
        // Release edge: end any hold and compare the travel with slideDistance. For example, a
        // press at x=100 and a release at x=180 travels 80 > 50 and calls LeftButtonEvent; a
        // release at x=30 travels 70 the other way and calls RightButtonEvent.
        if (!Input.GetMouseButton(0) && touchFlag) {
            touchFlag = false;
            onPress = false;
            time = 0f;
            if(slideDistance < (Input.mousePosition.x - positionX)){
                LeftButtonEvent();
            }
            if(slideDistance < (positionX - Input.mousePosition.x)){
                RightButtonEvent();
            }
        }
        // Press time only accumulates while a slot is held; it is reset to zero on release and by
        // the character info callback.
        if (onPress) {
            time += Time.deltaTime;
        }
        // Opens the info popup once the hold time passes the model's LongTapTime. It needs a slot
        // order other than 0, and the callback in setCharacterInfo resets the order to 0 when the
        // popup closes.
        if (SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.LongTapTime < time && !longTap
            && SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.SelectDeckOrder != 0) {
            longTap = true;
            setCharacterInfo(SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.SelectDeckOrder);
        }
    }

    /// <summary>
    /// Stores the working map record and moves the team marker. Deck ids 1 to 5 map to x = -60,
    /// -30, 0, 30, 60, so deck 4 sits at 30; any other id leaves the marker where it was. The y
    /// position is kept.
    /// </summary>
    private void setSelectDeck()
    {
        SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.SetTmpForDeck(userMapModel);
        // The team count of 5 is fixed here and matches the 1 to 5 wrap in the arrow handlers.
        deckLabel.text = "チーム " + userMapModel.deckId + " / " + 5;
        if (userMapModel.deckId == 1) {
            selectDeck.transform.localPosition = new Vector3(-60f, selectDeck.transform.localPosition.y, 0f);
        } else if (userMapModel.deckId == 2) {
            selectDeck.transform.localPosition = new Vector3(-30f, selectDeck.transform.localPosition.y, 0f);
        } else if (userMapModel.deckId == 3) {
            selectDeck.transform.localPosition = new Vector3(0f, selectDeck.transform.localPosition.y, 0f);
        } else if (userMapModel.deckId == 4) {
            selectDeck.transform.localPosition = new Vector3(30f, selectDeck.transform.localPosition.y, 0f);
        } else if (userMapModel.deckId == 5) {
            selectDeck.transform.localPosition = new Vector3(60f, selectDeck.transform.localPosition.y, 0f);
        }
    }

    /// <summary>
    /// Looks up the selected team's working deck, resolves each slot's owned record and master
    /// record, and fills every stat label and slot widget from them.
    /// </summary>
    private void setDeck()
    {
        // Reads the working copy of the deck, so edits not yet saved by connect are what the
        // screen shows.
        Garveto.UserDeckListModel.UserDeckModel userDeckModel = SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.GetTmp(userMapModel.deckId);

        characterModel1 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId1);
        characterModel2 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId2);
        characterModel3 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId3);
        characterModel4 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId4);
        Garveto.MasterCharacterListModel.MasterCharacterModel characterMasterModel1 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterModel1.characterId);
        Garveto.MasterCharacterListModel.MasterCharacterModel characterMasterModel2 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterModel2.characterId);
        Garveto.MasterCharacterListModel.MasterCharacterModel characterMasterModel3 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterModel3.characterId);
        Garveto.MasterCharacterListModel.MasterCharacterModel characterMasterModel4 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterModel4.characterId);

        // HP, time and heal labels are plain sums of the four owned records' values.
        hpLabel.text = ((characterModel1.hp + characterModel2.hp + characterModel3.hp + characterModel4.hp).ToString());
        // Shows total master cost against the cap (rank - 1) + 30. For example, rank 1 gives "x /
        // 30" and rank 6 gives "x / 35"; checkCost uses the same formula.
        costLabel.text = (characterMasterModel1.cost + characterMasterModel2.cost + characterMasterModel3.cost + characterMasterModel4.cost).ToString() + " / " + ((userMapModel.rank - 1) + 30);
        timeLabel.text = ((characterModel1.time + characterModel2.time + characterModel3.time + characterModel4.time).ToString());
        healLabel.text = ((characterModel1.heal + characterModel2.heal + characterModel3.heal + characterModel4.heal).ToString());
        // Per-type attack totals: each slot adds its attack only to the bucket of its master type.
        // For example, two fire-type slots with attack 120 and 80 give a hi total of 200. A type
        // outside the six listed adds to none.
        int hi = 0;
        int mizu = 0;
        int kusa = 0;
        int kaminari = 0;
        int yami = 0;
        int sei = 0;
        if (characterMasterModel1.type == Garveto.MasterCharacterListModel.CharacterType.HI) {
            hi += characterModel1.attack;
        } else if (characterMasterModel1.type == Garveto.MasterCharacterListModel.CharacterType.MIZU) {
            mizu += characterModel1.attack;
        } else if (characterMasterModel1.type == Garveto.MasterCharacterListModel.CharacterType.KUSA) {
            kusa += characterModel1.attack;
        } else if (characterMasterModel1.type == Garveto.MasterCharacterListModel.CharacterType.KAMINARI) {
            kaminari += characterModel1.attack;
        } else if (characterMasterModel1.type == Garveto.MasterCharacterListModel.CharacterType.YAMI) {
            yami += characterModel1.attack;
        } else if (characterMasterModel1.type == Garveto.MasterCharacterListModel.CharacterType.SEI) {
            sei += characterModel1.attack;
        }
        if (characterMasterModel2.type == Garveto.MasterCharacterListModel.CharacterType.HI) {
            hi += characterModel2.attack;
        } else if (characterMasterModel2.type == Garveto.MasterCharacterListModel.CharacterType.MIZU) {
            mizu += characterModel2.attack;
        } else if (characterMasterModel2.type == Garveto.MasterCharacterListModel.CharacterType.KUSA) {
            kusa += characterModel2.attack;
        } else if (characterMasterModel2.type == Garveto.MasterCharacterListModel.CharacterType.KAMINARI) {
            kaminari += characterModel2.attack;
        } else if (characterMasterModel2.type == Garveto.MasterCharacterListModel.CharacterType.YAMI) {
            yami += characterModel2.attack;
        } else if (characterMasterModel2.type == Garveto.MasterCharacterListModel.CharacterType.SEI) {
            sei += characterModel2.attack;
        }
        if (characterMasterModel3.type == Garveto.MasterCharacterListModel.CharacterType.HI) {
            hi += characterModel3.attack;
        } else if (characterMasterModel3.type == Garveto.MasterCharacterListModel.CharacterType.MIZU) {
            mizu += characterModel3.attack;
        } else if (characterMasterModel3.type == Garveto.MasterCharacterListModel.CharacterType.KUSA) {
            kusa += characterModel3.attack;
        } else if (characterMasterModel3.type == Garveto.MasterCharacterListModel.CharacterType.KAMINARI) {
            kaminari += characterModel3.attack;
        } else if (characterMasterModel3.type == Garveto.MasterCharacterListModel.CharacterType.YAMI) {
            yami += characterModel3.attack;
        } else if (characterMasterModel3.type == Garveto.MasterCharacterListModel.CharacterType.SEI) {
            sei += characterModel3.attack;
        }
        if (characterMasterModel4.type == Garveto.MasterCharacterListModel.CharacterType.HI) {
            hi += characterModel4.attack;
        } else if (characterMasterModel4.type == Garveto.MasterCharacterListModel.CharacterType.MIZU) {
            mizu += characterModel4.attack;
        } else if (characterMasterModel4.type == Garveto.MasterCharacterListModel.CharacterType.KUSA) {
            kusa += characterModel4.attack;
        } else if (characterMasterModel4.type == Garveto.MasterCharacterListModel.CharacterType.KAMINARI) {
            kaminari += characterModel4.attack;
        } else if (characterMasterModel4.type == Garveto.MasterCharacterListModel.CharacterType.YAMI) {
            yami += characterModel4.attack;
        } else if (characterMasterModel4.type == Garveto.MasterCharacterListModel.CharacterType.SEI) {
            sei += characterModel4.attack;
        }
        hiLabel.text = hi.ToString();
        mizuLabel.text = mizu.ToString();
        kusaLabel.text = kusa.ToString();
        kaminariLabel.text = kaminari.ToString();
        yamiLabel.text = yami.ToString();
        seiLabel.text = sei.ToString();


        // Each portrait's sprite is cleared first so the old image is not shown while the new
        // atlas is fetched.
        characterImage1.spriteName = string.Empty;
        // The atlas arrives through a callback, and the sprite name is set only once it is
        // assigned. The lambda reads the characterModel1 field when it runs, so it uses the slot's
        // record at that moment.
        SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(characterModel1.characterId, atlas => {
            characterImage1.atlas = atlas;
            characterImage1.spriteName = characterModel1.characterId + "_small";

        });
        // The frame sprite name is built from the type enum's name, so the atlas must hold a frame
        // named for each type.
        characterType1.spriteName = "CharacterTypeFrame_" + characterMasterModel1.type;
        // Skill id 0 means no skill and shows "-". Otherwise the label shows the skill's turn
        // minus the skill level; for example, turn 8 and level 3 shows 5.
        if (characterModel1.skillId == 0) {
            skillCountLabel1.text = "-";
        } else {
            Garveto.MasterSkillListModel.MasterSkillModel skillModel1 = SingletonMonoBehaviour<Garveto.MasterSkillListModel>.Instance.Get(characterModel1.skillId);
            skillCountLabel1.text = (skillModel1.turn - characterModel1.skillLevel).ToString();
        }
        
        characterImage2.spriteName = string.Empty;
        SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(characterModel2.characterId, atlas => {
            characterImage2.atlas = atlas;
            characterImage2.spriteName = characterModel2.characterId + "_small";
        });
        characterType2.spriteName = "CharacterTypeFrame_" + characterMasterModel2.type;
        if (characterModel2.skillId == 0) {
            skillCountLabel2.text = "-";
        } else {
            Garveto.MasterSkillListModel.MasterSkillModel skillModel2 = SingletonMonoBehaviour<Garveto.MasterSkillListModel>.Instance.Get(characterModel2.skillId);
            skillCountLabel2.text = (skillModel2.turn - characterModel2.skillLevel).ToString();
        }
        
        characterImage3.spriteName = string.Empty;
        SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(characterModel3.characterId, atlas => {
            characterImage3.atlas = atlas;
            characterImage3.spriteName = characterModel3.characterId + "_small";
        });
        characterType3.spriteName = "CharacterTypeFrame_" + characterMasterModel3.type;
        if (characterModel3.skillId == 0) {
            skillCountLabel3.text = "-";
        } else {
            Garveto.MasterSkillListModel.MasterSkillModel skillModel3 = SingletonMonoBehaviour<Garveto.MasterSkillListModel>.Instance.Get(characterModel3.skillId);
            skillCountLabel3.text = (skillModel3.turn - characterModel3.skillLevel).ToString();
        }
        
        characterImage4.spriteName = string.Empty;
        SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(characterModel4.characterId, atlas => {
            characterImage4.atlas = atlas;
            characterImage4.spriteName = characterModel4.characterId + "_small";
        });
        characterType4.spriteName = "CharacterTypeFrame_" + characterMasterModel4.type;
        if (characterModel4.skillId == 0) {
            skillCountLabel4.text = "-";
        } else {
            Garveto.MasterSkillListModel.MasterSkillModel skillModel4 = SingletonMonoBehaviour<Garveto.MasterSkillListModel>.Instance.Get(characterModel4.skillId);
            skillCountLabel4.text = (skillModel4.turn - characterModel4.skillLevel).ToString();
        }

    }

    /// <summary>
    /// Returns false as soon as any team's master cost total is over the cap (rank - 1) + 30, and
    /// true if every working deck fits. At rank 3 the cap is 32, so a team costing 33 fails and one
    /// costing 32 passes.
    /// </summary>
    private bool checkCost()
    {
        // Checks every working deck, not only the one shown, so the save is blocked if any team is
        // over cost.
        foreach (Garveto.UserDeckListModel.UserDeckModel deckModel in SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.GetTmpAll().Values) {
            int cost = 0;

            Garveto.UserCharacterListModel.UserCharacterModel characterModel1 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(deckModel.stockId1);
            Garveto.MasterCharacterListModel.MasterCharacterModel characterMasterModel1 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterModel1.characterId);
            cost = cost + characterMasterModel1.cost;

            Garveto.UserCharacterListModel.UserCharacterModel characterModel2 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(deckModel.stockId2);
            Garveto.MasterCharacterListModel.MasterCharacterModel characterMasterModel2 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterModel2.characterId);
            cost = cost + characterMasterModel2.cost;

            Garveto.UserCharacterListModel.UserCharacterModel characterModel3 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(deckModel.stockId3);
            Garveto.MasterCharacterListModel.MasterCharacterModel characterMasterModel3 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterModel3.characterId);
            cost = cost + characterMasterModel3.cost;

            Garveto.UserCharacterListModel.UserCharacterModel characterModel4 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(deckModel.stockId4);
            Garveto.MasterCharacterListModel.MasterCharacterModel characterMasterModel4 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterModel4.characterId);
            cost = cost + characterMasterModel4.cost;

            if( ((userMapModel.rank - 1) + 30) < cost ){
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Steps to the previous team, wrapping from 1 to 5, then refreshes the marker and slots.
    /// </summary>
    public void LeftButtonEvent()
    {
        // A swipe or tap during the slide animation is dropped, so one gesture cannot skip two
        // decks.
        if (deck.GetComponent<Animation>().isPlaying) {
            return;
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

        // PlayNow starts the clip at once instead of waiting for any queued clip.
        deck.GetComponent<Animation>().PlayQueued("DeckSelectLeftStart", QueueMode.PlayNow);
        if (userMapModel.deckId == 1) {
            userMapModel.deckId = 5;
        } else {
            userMapModel.deckId = userMapModel.deckId - 1;
        }
        // setSelectDeck must run after deckId changes, so the new id is written back to the map
        // model before setDeck reads it.
        setSelectDeck();
        setDeck();
    }

    /// <summary>
    /// Steps to the next team, wrapping from 5 to 1. It mirrors LeftButtonEvent in every other
    /// respect.
    /// </summary>
    public void RightButtonEvent()
    {
        if (deck.GetComponent<Animation>().isPlaying) {
            return;
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

        deck.GetComponent<Animation>().PlayQueued("DeckSelectRightStart", QueueMode.PlayNow);
        if (userMapModel.deckId == 5) {
            userMapModel.deckId = 1;
        } else {
            userMapModel.deckId = userMapModel.deckId + 1;
        }
        setSelectDeck();
        setDeck();
    }

    /// <summary>
    /// Leaves for the character menu with a 0.5 second fade; onButtonPress stays set, so no other
    /// button acts during the fade.
    /// </summary>
    public void BackButtonEvent()
    {
        if (onButtonPress) {
            return;
        }
        onButtonPress = true;

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("cancel");

        SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterMenu, 0.5f);
    }

    /// <summary>
    /// Saves all teams if checkCost passes; otherwise it opens a dialog and keeps the player on
    /// this screen.
    /// </summary>
    public void OkButtonEvent()
    {
        if (onButtonPress) {
            return;
        }
        onButtonPress = true;

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

        // The loading overlay stays up until the save callback in connect hides it.
        if (checkCost()) {
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
            StartCoroutine(connect());
        } else {
            // The dialog is created from the resource prefab and then reached through its
            // singleton, so it must register its Instance as soon as it is created.
            Instantiate(Resources.Load("UIDialog"));
            StateDialog stateDialog = SingletonMonoBehaviour<StateDialog>.Instance;
            stateDialog.message.text = "コストオーバーしているチームがあるよ\nおでかけしてランクをあげよう！";
            // Closing the cost-over dialog clears the guard so the player can edit teams and try
            // again.
            stateDialog.callback = delegate {
                onButtonPress = false;
            };
        }
    }

    /// <summary>
    /// Opens the character list to choose a character for slot 1. The list reads SelectDeckOrder,
    /// backState and selectType from the master model.
    /// </summary>
    public void Character1ButtonEvent()
    {
        // A release that ends a long tap also raises this click, and longTap being set stops it
        // from opening the list over the popup.
        if (!longTap) {
            if (onButtonPress) {
                return;
            }
            onButtonPress = true;
            SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
            Garveto.MasterCharacterListModel masterCharacterListModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance;
            // Slot orders run 1 to 4, matching stockId1 to stockId4; 0 means no slot is selected.
            masterCharacterListModel.SelectDeckOrder = 1;
            masterCharacterListModel.backState = State.GameState.CharacterDeck;
            masterCharacterListModel.selectType = Garveto.MasterCharacterListModel.SelectType.SINGLE;
            // SINGLE is the select type set here before leaving, and backState names this screen
            // as the return target.
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterList, 0.5f);
        }
    }
    public void Character2ButtonEvent()
    {
        if (!longTap) {
            if (onButtonPress) {
                return;
            }
            onButtonPress = true;
            SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
            Garveto.MasterCharacterListModel masterCharacterListModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance;
            masterCharacterListModel.SelectDeckOrder = 2;
            masterCharacterListModel.backState = State.GameState.CharacterDeck;
            masterCharacterListModel.selectType = Garveto.MasterCharacterListModel.SelectType.SINGLE;
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterList, 0.5f);
        }
    }
    public void Character3ButtonEvent()
    {
        if (!longTap) {
            if (onButtonPress) {
                return;
            }
            onButtonPress = true;
            SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
            Garveto.MasterCharacterListModel masterCharacterListModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance;
            masterCharacterListModel.SelectDeckOrder = 3;
            masterCharacterListModel.backState = State.GameState.CharacterDeck;
            masterCharacterListModel.selectType = Garveto.MasterCharacterListModel.SelectType.SINGLE;
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterList, 0.5f);
        }
    }
    public void Character4ButtonEvent()
    {
        if (!longTap) {
            if (onButtonPress) {
                return;
            }
            onButtonPress = true;
            SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
            Garveto.MasterCharacterListModel masterCharacterListModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance;
            masterCharacterListModel.SelectDeckOrder = 4;
            masterCharacterListModel.backState = State.GameState.CharacterDeck;
            masterCharacterListModel.selectType = Garveto.MasterCharacterListModel.SelectType.SINGLE;
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterList, 0.5f);
        }
    }

    /// <summary>
    /// Starts a hold on slot 1: it records the slot order that Update and setCharacterInfo use and
    /// starts the hold timer.
    /// </summary>
    public void OnPress1()
    {
        SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.SelectDeckOrder = 1;
        onPress = true;
    }
    public void OnPress2()
    {
        SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.SelectDeckOrder = 2;
        onPress = true;
    }
    public void OnPress3()
    {
        SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.SelectDeckOrder = 3;
        onPress = true;
    }
    public void OnPress4()
    {
        SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.SelectDeckOrder = 4;
        onPress = true;
    }
    /// <summary>
    /// Marks the held slot's stock on the owned-character model and opens the info popup. An order
    /// outside 1 to 4 leaves the previous stock in place.
    /// </summary>
    private void setCharacterInfo(int order)
    {
        if (order == 1) {
            SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetStock(characterModel1.stockId);
        } else if (order == 2) {
            SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetStock(characterModel2.stockId);
        } else if (order == 3) {
            SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetStock(characterModel3.stockId);
        } else if (order == 4) {
            SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetStock(characterModel4.stockId);
        }
        // The popup is created from the resource prefab and reached through its singleton, so the
        // callback is attached right after creation.
        Instantiate(Resources.Load("UICharacterInfo"));
        // Closing the popup resets the hold state and slot order, which lets a new hold or a slot
        // click work again.
        SingletonMonoBehaviour<StateCharacterInfo>.Instance.callback = delegate {
            onPress = false;
            longTap = false;
            time = 0f;
            SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.SelectDeckOrder = 0;
        };
    }

    /// <summary>
    /// Opens the how-to-play web view dialog. Its single-button callback clears the button guard.
    /// </summary>
    public void HelpButtonEvent() { 
        if (onButtonPress) {
            return;
        }
        onButtonPress = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

        GameController gameController = SingletonMonoBehaviour<GameController>.Instance;
        // The web view dialog reads its address from the game controller, so the field is set
        // before the prefab is created.
        gameController.webViewUrl = "https://app.example/lm/webview/how_to_play/deck.php";
        Instantiate(Resources.Load("UIDialogWebView"));
        StateDialogWebView stateDialogWebView = SingletonMonoBehaviour<StateDialogWebView>.Instance;
        stateDialogWebView.buttonNumber = 1;
        stateDialogWebView.message.text = "あそびかた";
        stateDialogWebView.yesCallback = delegate {
            onButtonPress = false;
        };
    }

    /// <summary>
    /// Posts all five working teams to the server as a deck save, then hands the reply to the
    /// shared model parser with success and resend handlers.
    /// </summary>
    private IEnumerator connect()
    {
        // The shared form is built for the "character_deck_save" action; the fields below are
        // added to it.
        WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("character_deck_save");

        string deck1_stock_ids_string = string.Empty;
        string deck2_stock_ids_string = string.Empty;
        string deck3_stock_ids_string = string.Empty;
        string deck4_stock_ids_string = string.Empty;
        string deck5_stock_ids_string = string.Empty;
        // Each team becomes "id1,id2,id3,id4" in slot order, for example "12,7,33,5". A deck id
        // missing from the working set is sent as an empty string.
        foreach (Garveto.UserDeckListModel.UserDeckModel userDeckModel in SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.GetTmpAll().Values) {
            if (userDeckModel.deckId == 1) {
                deck1_stock_ids_string = userDeckModel.stockId1.ToString() + "," + userDeckModel.stockId2.ToString() + "," + userDeckModel.stockId3.ToString() + "," + userDeckModel.stockId4.ToString();
            }
            if (userDeckModel.deckId == 2) {
                deck2_stock_ids_string = userDeckModel.stockId1.ToString() + "," + userDeckModel.stockId2.ToString() + "," + userDeckModel.stockId3.ToString() + "," + userDeckModel.stockId4.ToString();
            }
            if (userDeckModel.deckId == 3) {
                deck3_stock_ids_string = userDeckModel.stockId1.ToString() + "," + userDeckModel.stockId2.ToString() + "," + userDeckModel.stockId3.ToString() + "," + userDeckModel.stockId4.ToString();
            }
            if (userDeckModel.deckId == 4) {
                deck4_stock_ids_string = userDeckModel.stockId1.ToString() + "," + userDeckModel.stockId2.ToString() + "," + userDeckModel.stockId3.ToString() + "," + userDeckModel.stockId4.ToString();
            }
            if (userDeckModel.deckId == 5) {
                deck5_stock_ids_string = userDeckModel.stockId1.ToString() + "," + userDeckModel.stockId2.ToString() + "," + userDeckModel.stockId3.ToString() + "," + userDeckModel.stockId4.ToString();
            }
        }

        // The selected deck id and every team string are passed through EncryptRJ256 before they
        // are added to the form.
        form.AddField("deck_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(userMapModel.deckId.ToString()));
        form.AddField("deck1_stock_ids", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(deck1_stock_ids_string));
        form.AddField("deck2_stock_ids", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(deck2_stock_ids_string));
        form.AddField("deck3_stock_ids", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(deck3_stock_ids_string));
        form.AddField("deck4_stock_ids", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(deck4_stock_ids_string));
        form.AddField("deck5_stock_ids", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(deck5_stock_ids_string));

        // The coroutine waits here until the request completes, and only then installs the
        // handlers and parses the reply.
        WWW www = new WWW("https://app.example/lm/end_point.php", form);
        yield return www;
        // Success handler: restore the list sort, clear the guard and loading overlay, record this
        // screen as the current state, then fade to the character menu.
        SingletonMonoBehaviour<Model>.Instance.callback = delegate {
            FadeManager fadeManager = SingletonMonoBehaviour<FadeManager>.Instance;

            SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetSortUserCharacterListModel(0);
            onButtonPress = false;
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
            State state = SingletonMonoBehaviour<State>.Instance;
            state.CurrentState = State.GameState.CharacterDeck;
            fadeManager.LoadLevel(State.GameState.CharacterMenu, 0.5f);
        };
        // The resend handler restarts this coroutine, which rebuilds the form from the current
        // working decks.
        SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate {
            StartCoroutine(connect());
        };
        // The handlers must be installed before this call, because ParseResponse is what acts on
        // the reply.
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
    }

    /// <summary>
    /// Frees assets, such as the downloaded portrait atlases, that no longer have a reference once
    /// the screen is gone.
    /// </summary>
    void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
    }
}
