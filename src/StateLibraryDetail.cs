/*
 * Shows one character in detail on top of the library screen and lets the user claim that
 * character's reward. StateLibrary creates it and sets masterCharacterModel before Start. Start
 * loads a background atlas for the character's type. StartAnimationEndEvent then shows the image,
 * the befriended count and how many more are needed. The Get button sends a save request, and on
 * success passes the character id back to StateLibrary.gotHeartCharacterId. Closing runs callback,
 * then destroys the cloned atlas and the popup. onPress stops the OK and Get buttons from running
 * twice.
 */
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;

public class StateLibraryDetail : SingletonMonoBehaviour<StateLibraryDetail> {
    [SerializeField]
    public Animation animations;

    [SerializeField]
    private UISprite background1;

    [SerializeField]
    private UISprite background2;

    [SerializeField]
    private UISprite characterImage;

    [SerializeField]
    private GameObject informationObjects;

    [SerializeField]
    private GameObject subspecies;

    [SerializeField]
    private UILabel countLabel;

    [SerializeField]
    private UILabel remainLabel;

    [SerializeField]
    private GameObject getButton;

    /// <summary>
    /// Must be assigned right after instantiation, before Start reads its type.
    /// </summary>
    public Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel;

    private UIAtlas backgroundAtlas;

    private bool onPress = false;

    public Callback callback;
    public Callback gotCallback;
    public delegate void Callback();

    //--------------------------------UnityMethod-----------------------------

    public void Awake() {
        // Same single-instance rule as the library: any extra copy destroys itself.
        if (this != SingletonMonoBehaviour<StateLibraryDetail>.Instance) {
            Destroy(gameObject);
            return;
        }
    }

    void Start() {
        informationObjects.SetActive(false);
        subspecies.SetActive(false);
        getButton.SetActive(false);
        characterImage.spriteName = string.Empty;
        countLabel.text = string.Empty;
        remainLabel.text = string.Empty;
        string loadAtlasPath = "Atlas/QuestSkill" + masterCharacterModel.type + "Atlas";
        // Instantiating the loaded atlas makes a scene object named with the "(Clone)" suffix,
        // which destroy later finds by that name and removes.
        backgroundAtlas = Instantiate(Resources.Load(loadAtlasPath, typeof(UIAtlas))) as UIAtlas;
        background1.atlas = backgroundAtlas;
        background2.atlas = backgroundAtlas;
        background1.spriteName = "SkillCutinBack_" + masterCharacterModel.type;
        background2.spriteName = "SkillCutinFront_" + masterCharacterModel.type;

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("library_detail");
    }

    void Update() {
    }

    //--------------------------------AnimationEvent-----------------------------

    public void StartAnimationEndEvent() {
        informationObjects.SetActive(true);
        getButton.SetActive(false);

        SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterBig(masterCharacterModel.characterId, delegate (UIAtlas atlas) {
            characterImage.atlas = atlas;
            characterImage.spriteName = masterCharacterModel.characterId + "_big";
        });

        Garveto.UserCharacterHistoryListModel.UserCharacterHistoryModel userCharacterHistoryModel = SingletonMonoBehaviour<Garveto.UserCharacterHistoryListModel>.Instance.Get(masterCharacterModel.characterId);
        // The number required comes from a constant chosen by rarity, minus the befriended count,
        // floored at 0. For example, a requirement of 10 with count 3 shows 7. Count 12 gives -2,
        // which becomes 0.
        int remain = SingletonMonoBehaviour<Garveto.MasterConstantsListModel>.Instance.Get("library_reward_count_" + masterCharacterModel.rarity).value;
        if (userCharacterHistoryModel.characterId == 0) {
            countLabel.text = "なかまにした数 0";
        } else {
            countLabel.text = "なかまにした数 " + userCharacterHistoryModel.count;
            remain -= userCharacterHistoryModel.count;
            if (remain < 0) {
                remain = 0;
            }
            // The Get button appears only when nothing remains and the reward has not been taken.
            if (remain <= 0 && !userCharacterHistoryModel.isGotHeart) {
                getButton.SetActive(true);
            }

            subspecies.SetActive(userCharacterHistoryModel.isGotSubspecies);
        }
        remainLabel.text = "心GETまであと " + remain;
    }

    //--------------------------------ButtonEvent-----------------------------

    public void OkButtonEvent() {
        if (onPress) {
            return;
        }
        // onPress is never reset in this class, so after OK or Get the popup ignores further
        // presses until it is destroyed.
        onPress = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("library_detail");
        informationObjects.SetActive(false);
        subspecies.SetActive(false);
        getButton.SetActive(false);
        characterImage.spriteName = string.Empty;
        countLabel.text = string.Empty;
        remainLabel.text = string.Empty;
        animations.PlayQueued("LibraryDetailEnd", QueueMode.PlayNow);
    }

    public void GetButtonEvent() {
        if (onPress) {
            return;
        }
        onPress = true;

        // The loading overlay stays up until the success callback in connect hides it.
        SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);

        StartCoroutine(connect());
    }

    //--------------------------------AnimationEvent-----------------------------

    private void destroy() {
        if (callback != null) {
            // Lets the library release its own onPress before this popup goes away.
            callback();
        }
        backgroundAtlas = null;
        // Removes the atlas copy made in Start, found by its clone name.
        Destroy(GameObject.Find("QuestSkill" + masterCharacterModel.type + "Atlas(Clone)"));
        Destroy(gameObject);
    }

    //--------------------------------Connect-----------------------------

    IEnumerator connect() {
        WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("library_save");
        // Sends the character id through the Model's EncryptRJ256, added to the common form for
        // the library_save command.
        wwwForm.AddField("character_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(masterCharacterModel.characterId.ToString()));

        WWW www = new WWW("https://game.example/lm/end_point.php", wwwForm);
        // Waits for the request to finish before any response handling starts.
        yield return www;

        //OK
        SingletonMonoBehaviour<Model>.Instance.callback = delegate {
            // On success, the loading overlay is hidden and the library's Update sees the id on
            // its next frame and opens the reward dialog. The closing animation then runs.
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
            SingletonMonoBehaviour<StateLibrary>.Instance.gotHeartCharacterId = masterCharacterModel.characterId;
            animations.PlayQueued("LibraryDetailEnd", QueueMode.PlayNow);
        };
        //リトライ
        SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate {
            // A retry starts a new request with the same character. onPress stays set throughout.
            StartCoroutine(connect());
        };
        //レスポンスの処理
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
    }

    //--------------------------------RemoveObject-----------------------------

    private void OnDestroy() {
        // Unloads assets no longer referenced once the popup and its atlas copy are gone.
        Resources.UnloadUnusedAssets();
    }
}
