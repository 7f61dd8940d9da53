/*
 * Shows the result of an evolution. Start stops the BGM, looks up the master entry for
 * beforeCharacterId and then the entry its evolveCharacterId points to, and loads that character's
 * big art. gokou spins every frame, and OK closes the dialog once through the callback and
 * PopupEnd. OnDestroy starts home2 and unloads unused assets.
 */
using UnityEngine;

public class StateDialogCharacterEvolveResult : SingletonMonoBehaviour<StateDialogCharacterEvolveResult> {
    //==============================
    // SerializeField
    //==============================
    [SerializeField]
    public Animation animations;
    [SerializeField]
    public GameObject gokou;
    [SerializeField]
    public UISprite afterCharacterImage;

    //==============================
    // Garveto
    //==============================
    public int beforeCharacterId;

    //==============================
    // delegate
    //==============================
    public delegate void Callback();
    public Callback callback = null;

    //==============================
    // bool
    //==============================
    bool isPress = false;       // 選択っぱなし禁止

    // Use this for initialization
    public void Awake() {
        if (this != Instance) {
            Destroy(this.gameObject);
            return;
        }
    }

    // Use this for initialization
    void Start() {
        // BGM停止
        SingletonMonoBehaviour<SoundManager>.Instance.StopSound();

        // beforeCharacterId must be set before Start; the evolved character is found through its
        // evolveCharacterId.
        Garveto.MasterCharacterListModel.MasterCharacterModel masterBeforeCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(beforeCharacterId);
        Garveto.MasterCharacterListModel.MasterCharacterModel masterAfterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(masterBeforeCharacterModel.evolveCharacterId);

        // キャラクター
        afterCharacterImage.spriteName = string.Empty;
        // The sprite is blanked first and filled only when SetCharacterBig hands back the atlas,
        // named from the id: id 25 gives "25_big".
        SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterBig(masterAfterCharacterModel.characterId, delegate(UIAtlas atlas) {
            afterCharacterImage.atlas = atlas;
            afterCharacterImage.spriteName = masterAfterCharacterModel.characterId + "_big";
        });

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("search_result");
    }

    // Update is called once per frame
    void Update() {
        gokou.transform.Rotate(0.0f, 0.0f, 0.2f);
    }

    public void OkButtonEvent() {
        // Presses after the first are ignored.
        if (isPress) { return; }
        isPress = true;
        if (callback != null) {
            callback();
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    //==============================
    // アニメーションイベント
    //==============================
    //終了時に呼ばれる
    void destroy() {
        Destroy(this.gameObject);
    }

    void OnDestroy() {
        // Resumes home2, which Start stopped.
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home2");
        Resources.UnloadUnusedAssets();
    }
}
