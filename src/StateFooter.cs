/*
 * Runs the footer bar. It shows a slowly rotating earth sprite whose atlas follows the time of
 * day, and a badge with how many 200-point searches the map points allow. It plays one tab
 * animation at a time and handles the five tab buttons. Each tab handler refuses while any of six
 * dialog singletons exists, while a search press is in progress, or while
 * State.OnPressHeaderAndFooter is set. Otherwise it sets that flag, refreshes the time-of-day
 * sprite, starts the move and slides selectArrow to the tab. The home handler clears the flag at
 * once and the character tab clears it in its server callback; shop, search and etc leave it set.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using MiniJSON;

public class StateFooter : SingletonMonoBehaviour<StateFooter> {
    [SerializeField]
    private Animation shopAnimation;
    [SerializeField]
    private Animation characterAnimation;
    [SerializeField]
    private Animation homeAnimation;
    [SerializeField]
    private Animation searchAnimation;
    [SerializeField]
    private Animation etcAnimation;
    
    [SerializeField]
    private UISprite earthSprite;
    
    [SerializeField]
    private GameObject searchCount;
    
    [SerializeField]
    private UILabel searchCountLabel;
    
    /// <summary>
    /// Slid along x to mark the chosen tab: -239 shop, -129 character, 0 home, 129 search, 251 etc;
    /// y and z are kept.
    /// </summary>
    [SerializeField]
    public GameObject selectArrow;
    
    /// <summary>
    /// Fetched in Awake and again every Update; only its point value is read, by SetSearchCount.
    /// </summary>
    private Garveto.UserMapModel.MapModel userMapModel;
    
    /// <summary>
    /// The three atlases are instantiated lazily, one per time of day, and reused until
    /// InitializeEarthSprite destroys them.
    /// </summary>
    private UIAtlas morningAtlas;
    private UIAtlas eveningAtlas;
    private UIAtlas nightAtlas;
    
    public void Awake() {
        // よその画面のStateオブジェクトなら削除
        if (this != SingletonMonoBehaviour<StateFooter>.Instance) {
            // Destroy(this) removes only this component; the GameObject and its other components
            // stay.
            Destroy(this);
            return;
        }
        // Fetched here because Unity calls OnEnable right after Awake and before Start, and
        // OnEnable's SetSearchCount reads this model.
        userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false);
    }
    
    /// <summary>
    /// Runs on each re-enable as well as the first, so the earth art and badge catch up with time
    /// and points changed while the footer was hidden.
    /// </summary>
    private void OnEnable() {
        setTimeZone();
        SetSearchCount();
    }
    
    private void Start() {
        SetSearchCount();
    }

    private void Update() {
        // Rotation is a fixed 0.02 degrees per frame, so its speed follows the frame rate: about
        // 1.2 degrees a second at 60 fps.
        userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false);
        earthSprite.gameObject.transform.Rotate(0, 0, 0.02f);
    }
    
    // 残り探検回数の更新
    public void SetSearchCount() {
        // One count per full 200 points. For example, 450 gives 2 and 199 hides the badge. From
        // 20000 points up (100 or more) the label shows 99+.
        if (userMapModel.point >= 200) {
            searchCount.SetActive(true);
            int count = Mathf.FloorToInt(userMapModel.point / 200);
            if (count <= 99) {
                searchCountLabel.text = count.ToString();
            } else {
                searchCountLabel.text = 99 + "+";
            }
        } else {
            searchCount.SetActive(false);
        }
    }
    
    public void InitializeEarthSprite()
    {
        // The fields are not nulled, but once Unity destroys the objects at frame end its null
        // comparison treats them as null, so setTimeZone loads fresh copies.
        if (morningAtlas != null) Destroy(morningAtlas.gameObject);
        if (eveningAtlas != null) Destroy(eveningAtlas.gameObject);
        if (nightAtlas != null) Destroy(nightAtlas.gameObject);
    }

    /// <summary>
    /// A zone other than these three leaves the sprite's atlas and name unchanged.
    /// </summary>
    private void setTimeZone() {
        // 昼夜の切り替え
        TimeUtil.TimeZoneType timeZone = TimeUtil.GetTimeZone();
        // 朝
        if (timeZone == TimeUtil.TimeZoneType.Morning) {
            if (morningAtlas == null) {
                // The prefab is loaded as a UIAtlas and copied; it is the copy's gameObject that
                // InitializeEarthSprite later destroys.
                morningAtlas = Instantiate(Resources.Load("Atlas/FooterMorningAtlas", typeof(UIAtlas))) as UIAtlas;
            }
            earthSprite.atlas = morningAtlas;
            earthSprite.spriteName = "Morning";
        }
        // 夕
        else if (timeZone == TimeUtil.TimeZoneType.Evening) {
            if (eveningAtlas == null) {
                eveningAtlas = Instantiate(Resources.Load("Atlas/FooterEveningAtlas", typeof(UIAtlas))) as UIAtlas;
            }
            earthSprite.atlas = eveningAtlas;
            earthSprite.spriteName = "Evening";
        }
        // 夜
        else if (timeZone == TimeUtil.TimeZoneType.Night) {
            if (nightAtlas == null) {
                nightAtlas = Instantiate(Resources.Load("Atlas/FooterNightAtlas", typeof(UIAtlas))) as UIAtlas;
            }
            earthSprite.atlas = nightAtlas;
            earthSprite.spriteName = "Night";
        }
    }
    
    // フッターのアニメーションをすべて止める
    public void StopFooterAnimation() {
        shopAnimation.Stop();
        characterAnimation.Stop();
        homeAnimation.Stop();
        searchAnimation.Stop();
        etcAnimation.Stop();
    }
    
    /// <summary>
    /// Passing true stops the other four tabs, so after it only the shop animation plays; false
    /// stops only the shop animation. The four setters below follow the same pattern for their own
    /// tabs.
    /// </summary>
    public void SetShopAnimation(bool is_play) {
        if (is_play) {
            shopAnimation.Play();
            characterAnimation.Stop();
            homeAnimation.Stop();
            searchAnimation.Stop();
            etcAnimation.Stop();
        } else {
            shopAnimation.Stop();
        }
    }
    
    public void SetCharacterAnimation(bool is_play) {
        if (is_play) {
            shopAnimation.Stop();
            characterAnimation.Play();
            homeAnimation.Stop();
            searchAnimation.Stop();
            etcAnimation.Stop();
        } else {
            characterAnimation.Stop();
        }
    }
    
    public void SetHomeAnimation(bool is_play) {
        if (is_play) {
            shopAnimation.Stop();
            characterAnimation.Stop();
            homeAnimation.Play();
            searchAnimation.Stop();
            etcAnimation.Stop();
        } else {
            homeAnimation.Stop();
        }
    }
    
    public void SetSearchAnimation(bool is_play) {
        if (is_play) {
            shopAnimation.Stop();
            characterAnimation.Stop();
            homeAnimation.Stop();
            searchAnimation.Play();
            etcAnimation.Stop();
        } else {
            searchAnimation.Stop();
        }
    }
    
    // その他のアニメーション
    public void SetEtcAnimation(bool is_play) {
        if (is_play) {
            shopAnimation.Stop();
            characterAnimation.Stop();
            homeAnimation.Stop();
            searchAnimation.Stop();
            etcAnimation.Play();
        } else {
            etcAnimation.Stop();
        }
    }
    
    public void CharacterButtonEvent() {
        // A footer press is ignored while any of these six dialogs or overlays exists.
        if (
            SingletonMonoBehaviour<StateDialog>.Instance != null ||
            SingletonMonoBehaviour<StateDialogYesNo>.Instance != null ||
            SingletonMonoBehaviour<StateDialogWebView>.Instance != null ||
            SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null ||
            SingletonMonoBehaviour<StatePresent>.Instance != null ||
            SingletonMonoBehaviour<StateDialogTransaction>.Instance != null
        ) return;
        
        // On the search screen, a press already being handled there also blocks the footer.
        if (
            SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.Search &&
            SingletonMonoBehaviour<StateSearch>.Instance.onPress
        ) return;
        
        // Checked and set before any other work, so only one header or footer action runs at a
        // time; here the flag is cleared in the server callback.
        if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) return;
        SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;
        
        setTimeZone();
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // The loading indicator stays up through the request and is hidden by the Model callback.
        SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
        StartCoroutine(connectToCharacter());
        selectArrow.SetActive(true);
        selectArrow.transform.localPosition = new Vector3(-129, selectArrow.transform.localPosition.y, selectArrow.transform.localPosition.z);
    }

    public void SearchEvent() {
        if (
            SingletonMonoBehaviour<StateDialog>.Instance != null ||
            SingletonMonoBehaviour<StateDialogYesNo>.Instance != null ||
            SingletonMonoBehaviour<StateDialogWebView>.Instance != null ||
            SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null ||
            SingletonMonoBehaviour<StatePresent>.Instance != null ||
            SingletonMonoBehaviour<StateDialogTransaction>.Instance != null
        ) return;
        
        if (
            SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.Search &&
            SingletonMonoBehaviour<StateSearch>.Instance.onPress
        ) return;
        
        if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) return;
        SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;
        
        setTimeZone();
        // The sound and arrow move happen only when LoadLevel accepts the request.
        if (SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Search, 0.5f) == false) return;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        selectArrow.SetActive(true);
        selectArrow.transform.localPosition = new Vector3(129, selectArrow.transform.localPosition.y, selectArrow.transform.localPosition.z);
    }
    
    public void HomeButtonEvent() {
        if (
            SingletonMonoBehaviour<StateDialog>.Instance != null ||
            SingletonMonoBehaviour<StateDialogYesNo>.Instance != null ||
            SingletonMonoBehaviour<StateDialogWebView>.Instance != null ||
            SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null ||
            SingletonMonoBehaviour<StatePresent>.Instance != null ||
            SingletonMonoBehaviour<StateDialogTransaction>.Instance != null
        ) return;
        
        if (
            SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.Search &&
            SingletonMonoBehaviour<StateSearch>.Instance.onPress
        ) return;
        
        if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) return;
        SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;
        
        setTimeZone();
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // Unlike the other tabs, the LoadLevel result is ignored and the flag is cleared straight
        // after the call.
        SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
        SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = false;
        selectArrow.SetActive(true);
        selectArrow.transform.localPosition = new Vector3(0, selectArrow.transform.localPosition.y, selectArrow.transform.localPosition.z);
    }
    
    public void ShopButtonEvent() {
        if (
            SingletonMonoBehaviour<StateDialog>.Instance != null ||
            SingletonMonoBehaviour<StateDialogYesNo>.Instance != null ||
            SingletonMonoBehaviour<StateDialogWebView>.Instance != null ||
            SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null ||
            SingletonMonoBehaviour<StatePresent>.Instance != null ||
            SingletonMonoBehaviour<StateDialogTransaction>.Instance != null
        ) return;
        
        if (
            SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.Search &&
            SingletonMonoBehaviour<StateSearch>.Instance.onPress
        ) return;
        
        if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) return;
        SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;
        
        setTimeZone();
        if (SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Shop, 0.5f) == false) return;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        selectArrow.SetActive(true);
        selectArrow.transform.localPosition = new Vector3(-239, selectArrow.transform.localPosition.y, selectArrow.transform.localPosition.z);
    }
    
    public void EtcButtonEvent() {
        if (
            SingletonMonoBehaviour<StateDialog>.Instance != null ||
            SingletonMonoBehaviour<StateDialogYesNo>.Instance != null ||
            SingletonMonoBehaviour<StateDialogWebView>.Instance != null ||
            SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null ||
            SingletonMonoBehaviour<StatePresent>.Instance != null ||
            SingletonMonoBehaviour<StateDialogTransaction>.Instance != null
        ) return;
        
        if (
            SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.Search &&
            SingletonMonoBehaviour<StateSearch>.Instance.onPress
        ) return;
        
        if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) return;
        SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;
        
        setTimeZone();
        if (SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.EtcMenu, 0.5f) == false) return;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        selectArrow.SetActive(true);
        selectArrow.transform.localPosition = new Vector3(251, selectArrow.transform.localPosition.y, selectArrow.transform.localPosition.z);
    }
    
    /// <summary>
    /// Waits 0.1 seconds, posts Model's common form with the character_start action, and waits for
    /// the reply. It then registers both callbacks on Model before handing it the reply text
    /// through ParseResponse.
    /// </summary>
    private IEnumerator connectToCharacter() {
        yield return new WaitForSeconds(0.1f);
        
        // 通信---------------------------------------------------------------
        var post = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("character_start");
        var www = new WWW("https://game.example/lm/end_point.php", post);
        yield return www;
        
        // コールバック登録
        SingletonMonoBehaviour<Model>.Instance.callback = () => {
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterMenu, 0.5f);
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
            SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = false;
            
            // 挨拶クエストの結果----------------------------------------------
            SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.stockMasterMissionModel = default(Garveto.MasterMissionListModel.MasterMissionModel);
            
            // 返ってきたデータから達成したクエスト情報をセットしておく
            var sendData = Json.Deserialize(www.text) as Dictionary<string, object>;
            // The stored mission is reset first, so a reply without this key leaves it at default.
            // The value is cast to string before int.Parse, so the reply must carry the id as a
            // JSON string such as "12". MiniJSON gives a JSON number as a long or double, which
            // would fail that cast.
            if (sendData.ContainsKey("mission_achievement")) {
                // 達成したクエストID
                var achieveId = int.Parse((string)sendData["mission_achievement"]);
                SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.stockMasterMissionModel = SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.Get(achieveId);
            }
        };
        
        // 再送信用---------------------------
        SingletonMonoBehaviour<Model>.Instance.resendCallback = () => {
            // Starts the whole coroutine again, including the 0.1 second delay, and sends a new
            // request.
            StartCoroutine(connectToCharacter());
        };
        
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
    }

    private void OnDestroy()
    {
        // Frees Resources-loaded assets, such as the loaded atlas prefabs, once nothing references
        // them.
        Resources.UnloadUnusedAssets();
    }
}
