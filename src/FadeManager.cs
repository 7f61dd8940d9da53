/*
 * Drives the full-screen fade that covers every state change and shows a looping loading caption
 * while the screen is covered. LoadLevel shows the fade objects and starts TransScene, which
 * raises fadeAlpha to 1 and then calls State.StateChange. State later starts AfterStateChange,
 * which lowers fadeAlpha back to 0 and hides everything. fadeAlpha is the shared value: the
 * coroutines write it, OnGUI copies it into the sprite colours, and Update uses it to decide
 * whether to animate the caption. AfterStateChange relies on intervalTime, which TransScene sets,
 * so the two must run in that order.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// フェード処理
/// </summary>
public class FadeManager : SingletonMonoBehaviour<FadeManager>
{
    [SerializeField]
    /// <summary>フェード処理を行うオブジェクト格納</summary>
    public GameObject fadeObjects;
    /// <summary>フェード処理のバックグラウンドのオブジェクト格納</summary >
    [SerializeField]
    public GameObject fadeBackground;
    /// <summary>フェード画像</summary>
    [SerializeField]
    public UISprite sprite;
    /// <summary>フェード地球</summary>
    [SerializeField]
    public UISprite earth;
    /// <summary>ロード時画面</summary>
    [SerializeField]
    public UILabel loadingLabel;

    /// <summary>フェードのアルファ値</summary>
    private float fadeAlpha;
    /// <summary>フェード中かどうか</summary>
    public bool isFading;
    /// <summary>フェード間隔時間</summary>
    private float intervalTime;
    /// <summary>ロード時の文章(なうろーでぃんぐ)の更新用フレーム数</summary>
    private int flame;

    public void Awake()
    {
        // Removes only this component, not its GameObject, when it is not the object the
        // singleton's Instance returns.
        if (this != FadeManager.Instance)
        {
            Destroy(this);
            return;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start()
    {

    }

    // <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        // 読み込み中のみ」のみ文章の表示を行う
        if (0 < fadeAlpha)
        {
            // Runs every frame while fadeAlpha is above zero, so the caption keeps animating from
            // fade-in through fade-out.
            setLabel();
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize()
    {
        // オブジェクト非表示
        fadeObjects.SetActive(false);
        // Leaves the fade hidden and transparent, so the first LoadLevel starts from a clear
        // screen.
        fadeBackground.SetActive(false);

        // フェードアルファを初期化
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f);

        // フェード動作中を解除
        isFading = false;
    }

    /// <summary>
    /// GUI描画処理
    /// </summary>
    public void OnGUI()
    {
        // フェード中のみバックグラウンド描画のレンダリング
        if (isFading == false)
        {
            // Once isFading is false, the last alpha written stays on the sprites.
            return;
        }

        // フェード処理
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, fadeAlpha);
        // The earth and caption are forced to white and only follow the fade alpha; the main
        // sprite keeps its own RGB.
        earth.color = new Color(1, 1, 1, fadeAlpha);
        loadingLabel.color = new Color(1, 1, 1, fadeAlpha);
    }

    /// <summary>
    /// ステート遷移をするかどうかを判定し、遷移する場合は緞帳開始処理
    /// </summary>
    /// <param name="state">ステート</param>
    /// <param name="interval">間隔</param>
    public bool LoadLevel(State.GameState state, float interval = 0.5f)
    {
        // A request for the state already shown is refused, except Map, QuestGod and
        // CharacterList, which may reload themselves.
        if (State.Instance.CurrentState == state &&
            state != State.GameState.Map &&
            state != State.GameState.QuestGod &&
            state != State.GameState.CharacterList)
        {
            // Clears the header/footer press flag here because no fade will run to clear it later.
            State.Instance.OnPressHeaderAndFooter = false;
            return false;
        }

        // オブジェクト表示
        fadeObjects.SetActive(true);
        fadeBackground.SetActive(true);

        // Returns before the fade finishes; callers get true as soon as the transition has
        // started.
        StartCoroutine(TransScene(state, interval));
        return true;
    }

    /// <summary>
    /// ステート遷移(フェードイン)を行う
    /// </summary>
    /// <returns>The scene.</returns>
    /// <param name="state">State.</param>
    /// <param name="interval">Interval.</param>
    private IEnumerator TransScene(State.GameState state, float interval)
    {
        // 間隔時間
        intervalTime = interval;

        // フェード中
        isFading = true;

        float time = 0f;
        while (time <= interval)
        {
            // time advances at twice deltaTime, so the fade lasts about interval/2 seconds; with
            // interval 0.5 at 60 fps, time rises about 0.033 per frame and the loop ends after
            // roughly 16 frames.
            fadeAlpha = Mathf.Lerp(0f, 1f, time / interval);
            time += Time.deltaTime * 2;
            yield return 0;
        }

        // フェード２重処理用の対応処理
        if (fadeAlpha != 1f)
        {
            // The loop exits once time passes interval, usually with alpha just under 1, so it is
            // forced to exactly 1 and held for a frame before the scene is swapped.
            fadeAlpha = 1f;
            yield return 0;
        }

        // シーン遷移
        State.Instance.StateChange(state);
    }

    /// <summary>
    /// ステート遷移処理終わり(フェードアウト)を行う
    /// </summary>
    public IEnumerator AfterStateChange()
    {
        float time = 0f;
        while (time <= intervalTime)
        {
            // Mirrors the fade-in using the intervalTime stored by TransScene.
            fadeAlpha = Mathf.Lerp(1f, 0f, time / intervalTime);
            time += Time.deltaTime * 2;
            yield return 0;
        }

        // フェード終わり処理
        fadeObjects.SetActive(false);
        fadeBackground.SetActive(false);
        isFading = false;

        // ボタン押下中処理
        State.Instance.OnPressHeaderAndFooter = false;
    }

    /// <summary>
    /// ロードの文章の表示
    /// </summary>
    private void setLabel()
    {
        // flame counts frames and keeps its count between fades; the caption changes every 30
        // frames and the cycle restarts after 120.
        flame++;
        if (flame == 30)
        {
            loadingLabel.text = "なうろーでぃんぐ";
        }
        else if (flame == 60)
        {
            loadingLabel.text = "なうろーでぃんぐ.";
        }
        else if (flame == 90)
        {
            loadingLabel.text = "なうろーでぃんぐ..";
        }
        else if (flame == 120)
        {
            loadingLabel.text = "なうろーでぃんぐ...";
            flame = 0;
        }
    }
}
