/*
 * Shows a character's large portrait over a spinning background as a skill-change popup. Start
 * blanks the sprite, asks AssetDownload for the character's atlas and plays the 'search_result'
 * sound; the caller must set characterId before Start. Update turns the background every frame.
 * The OK button runs the callback once, hides the background and starts PopupEnd.
 */
using UnityEngine;
using Garveto;

/// <summary>
/// ステート[DialogSkillChange]のスクリプト
/// </summary>
public class StateDialogSkillChange : SingletonMonoBehaviour<StateDialogSkillChange> {
    //==============================================================================
    // デリゲート
    //==============================================================================
    /// <summary>OKボタン押下時</summary>
    public delegate void Callback();

    //==============================================================================
    // 変数(Inspector)
    //==============================================================================
    // アニメーション
    [SerializeField]
    public Animation animations;
    
    // 背景
    [SerializeField]
    public GameObject background;
    
    // 発動するキャラクター
    [SerializeField]
    private UISprite characterSprite;
    
    // 特訓後スキル名
    [SerializeField]
    public UILabel afterSkillNameLabel;

    // 特訓後スキルレベル
    [SerializeField]
    public UILabel afterSkillLevelLabel;

    // 特訓後スキルターン
    [SerializeField]
    public UILabel afterSkillTurnLabel;

    // 特訓後スキル説明文
    [SerializeField]
    public UILabel afterSkillDescriptionLabel;

    //==============================================================================
    // 変数(Public)
    //==============================================================================
    // キャラクターマスタID
    public int characterId;
    
    // コールバック
    public Callback callback;
    
    //==============================================================================
    // 変数(Private)
    //==============================================================================
    bool isPress = false;       // 選択っぱなし禁止
    
    //==============================================================================
    // メソッド(Public)
    //==============================================================================
    /// <summary>
    /// 起動処理(1回のみ実行)
    /// </summary>
    public void Awake() {
        // ステートの生成で呼ばれた場合、最初のインスタンスを残し削除する
        if (this != SingletonMonoBehaviour<StateDialogSkillChange>.Instance) {
            // Extra copies destroy their GameObject so only the registered singleton survives.
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Start() {
        // キャラクター
        characterSprite.spriteName = string.Empty;
        // The sprite name was just cleared, so nothing shows until AssetDownload delivers the
        // atlas; id 101 then selects sprite '101_big'.
        SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig(characterId, atlas => {
            characterSprite.atlas = atlas;
            characterSprite.spriteName = characterId + "_big";
        });
        
        // SE再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("search_result");

    }

    /// <summary>
    /// 更新処理
    /// </summary>
    private void Update() {
        // The background turns 0.2 degrees about z per frame, so its speed follows the frame rate:
        // at 60 frames per second that is about 12 degrees a second.
        background.transform.Rotate(0, 0, 0.2f);
    }
    
    //==============================================================================
    // メソッド(Event・コールバック)
    //==============================================================================
    // OKボタン押下イベント
    public void OkButtonEvent() {
        if (isPress) { return; }
        // The flag is never reset, so the callback can run only once.
        isPress = true;
        // 押下時、コールバック生存確認
        if (callback != null) {
            // The callback runs synchronously, before the sound and the closing steps.
            callback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // The background is hidden as the close animation starts, so it disappears before the
        // popup finishes closing.
        background.SetActive(false);
        // PlayNow plays PopupEnd straight away.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Unity removes the object at frame end and then calls OnDestroy.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
