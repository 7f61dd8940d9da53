/*
 * Owns the current screen state and the GameObject that shows it. StateChange destroys the current
 * object, queues quest music when entering Quest, and then, unless ExceptionManager holds an
 * exception, starts generateScene. That coroutine loads the prefab "UI" + state name, swaps in the
 * 3D quest UI when entering or leaving Quest, waits for pending downloads, and finally starts
 * FadeManager's fade-out. The new object is always created while the fade covers the screen.
 */
using System.Collections;
using Garveto;
using UnityEngine;

/// <summary>
/// シーン、ステート管理
/// </summary>
public class State : SingletonMonoBehaviour<State>
{
    /// <summary>
    /// Each name also forms a Resources prefab path, for example Shop loads "UIShop".
    /// </summary>
    public enum GameState
    {
        Title,
        Tutorial,
        Home,
        Map,
        Search,
        SearchResult,
        Quest,
        QuestResult,
        QuestResultSubspecies,
        QuestGod,
        CharacterMenu,
        CharacterDeck,
        CharacterEnhance,
        CharacterEvolve,
        CharacterSell,
        CharacterList,
        Shop,
        EtcMenu,
        UserInfo,
        God,
        Ranking,
        ComboChallenge,
        ComboChallengeResult,
        Point,
    }

    [SerializeField]
    /// <summary>UIルートオブジェクト格納</summary>
    private GameObject uiRoot3D;

    /// <summary>カレントステート値</summary>
    public GameState CurrentState;

    /// <summary>カレントオブジェクト</summary>
    private GameObject currentObject;

    /// <summary>ヘッダー、フッターの押下処理中</summary>
    public bool OnPressHeaderAndFooter;

    public void Awake()
    {
        if (this != State.Instance)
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
        // タイトルオブジェクト読み込み(初期画面)
        currentObject = Instantiate(Resources.Load("UITitle")) as GameObject;
    }

    /// <summary>
    /// カレントオブジェクト設定
    /// </summary>
    /// <param name="current_object">カレントオブジェクト</param>
    public void SetCurrentObject(GameObject current_object)
    {
        this.currentObject = current_object;
    }

    /// <summary>
    /// 遷移ステート
    /// </summary>
    /// <param name="next_state">遷移先のステート</param>
    public void StateChange(GameState next_state)
    {
        // カレントオブジェクト解放
        if (currentObject != null)
        {
            Destroy(currentObject);
            currentObject = null;
        }

        // ソートイン画面に遷移する時に背景画像などのクエスト設定された音楽を読み込む
        if (next_state == State.GameState.Quest)
        {
            AssetDownload.Instance.LoadQuestMusic();
        }

        if (ExceptionManager.Instance.exception != null)
        {
            // When an exception is pending, no scene is created and the fade-out is never started,
            // so the fade objects stay shown.
            return;
        }

        StartCoroutine(generateScene(next_state));
    }

    private IEnumerator generateScene(GameState next_state)
    {
        // 次のオブジェクト読み込み
        currentObject = Instantiate(Resources.Load("UI" + next_state)) as GameObject;

        // ソートからこちらに戻った時に
        if (CurrentState == State.GameState.Quest)
        {
            // Checked before CurrentState is overwritten; Unity names instantiated copies with
            // "(Clone)", which is how the quest's 3D UI is found.
            GameObject quest3D = GameObject.Find("UIQuest3D(Clone)");
            Destroy(quest3D);
        }

        // ステート設定
        this.CurrentState = next_state;

        // ダンジョン画面はendsortがカメラの中に入ってこないようにクエストのUIを読み込む
        if (next_state == State.GameState.Quest)
        {
            GameObject quest3D = Instantiate(Resources.Load("UIQuest3D")) as GameObject;
            // Parenting under uiRoot3D and resetting the scale to 1 keeps the prefab's own size
            // under that root.
            quest3D.transform.SetParent(uiRoot3D.transform); // 親に設定する
            quest3D.transform.localScale = new Vector3(1, 1, 1);
        }

        yield return new WaitForSeconds(0.1f);
        // Runs after the old object was destroyed and a short wait, so its assets can be released.
        Resources.UnloadUnusedAssets();

        // ソートとか部分的な処理でしかロード画面を出さないようにしたので、
        // わんちゃん書けない可能性が出ているので、生成した後にロード画面の消す処理を行う
        while ((0 < AssetDownload.Instance.queue.Count) || (0 < AssetDownload.Instance.musicQueue.Count))
        {
            if ((next_state == State.GameState.Tutorial) || (next_state == State.GameState.CharacterList))
            {
                // Tutorial and CharacterList skip the wait for downloads and fade out at once.
                break;
            }

            yield return 0;
        }

        StartCoroutine(FadeManager.Instance.AfterStateChange());
    }
}
