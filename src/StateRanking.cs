/*
 * Drives the regional ranking screen. Start looks up the ranking currently in schedule. When there
 * is none, it shows a dialog whose callback clears the ranking-map flag and fades back to the map.
 * Otherwise it fills in the title, the schedule, the player's rank and points and the next point
 * reward, and it requests the banner and point images. The button handlers share one onPress flag
 * so only one action runs at a time, and each dialog they open clears that flag through its
 * callback.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;
using Garveto;

public class StateRanking : SingletonMonoBehaviour<StateRanking> {

    [SerializeField]
    private UILabel titleLabel;

    [SerializeField]
    private UITexture bannerSprite;

    [SerializeField]
    private UILabel scheduleOpenLabel;

    [SerializeField]
    private UILabel scheduleCloseLabel;

    [SerializeField]
    private UITexture pointSprite;

    [SerializeField]
    private UILabel nameLabel;

    [SerializeField]
    private UILabel rankingLabel;

    public Garveto.MasterRankingListModel.MasterRankingModel masterRankingModel;
    
    public Garveto.UserRankingListModel.UserRankingModel userRankingModel;

    /// <summary>
    /// Set by every button handler and cleared only by the callbacks of the dialogs they open;
    /// RankingMapButtonEvent leaves it set because it loads another scene.
    /// </summary>
    private bool onPress = false;

    /// <summary>
    /// A duplicate instance destroys its whole GameObject; nothing here keeps the survivor across
    /// scene loads.
    /// </summary>
    public void Awake () {
		if (this != SingletonMonoBehaviour<StateRanking>.Instance) {
			Destroy (gameObject);
			return;
		}
    }

    private void Start() {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home2");
        SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "ちいきイベントの成績を確認しよう";
        masterRankingModel = SingletonMonoBehaviour<MasterRankingListModel>.Instance.GetInSchedule();
        // A rankingId of 0 is treated as no ranking in schedule; returning here leaves the labels
        // and images unset.
        if (masterRankingModel.rankingId == 0) {
            Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クレーン開催期間が終わったよ\n\nリロードしてね";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {
                SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap = false;
                SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
            };
            return;
        }
        titleLabel.text = masterRankingModel.description;
        userRankingModel = SingletonMonoBehaviour<UserRankingListModel>.Instance.Get();
        scheduleOpenLabel.text = TimeUtil.UnixTimeToDateTime(masterRankingModel.openAt).ToString("M月d日 HH:mm:ss");
        scheduleCloseLabel.text = TimeUtil.UnixTimeToDateTime(masterRankingModel.closeAt).ToString("M月d日 HH:mm:ss");
        // A user rankingId of 0 is treated as having no entry yet, so placeholders are shown
        // instead of rank and points.
        if (userRankingModel.rankingId == 0) {
            rankingLabel.text = " -- th  -- pt";
        } else {
            // isOwnRanking is used as the player's rank number; ranks 1 to 3 get st, nd and rd and
            // every other value gets th, so rank 4 with 250 points reads "4th  250pt".
            int rank = userRankingModel.isOwnRanking;
            if (rank == 1) {
                rankingLabel.text = rank + "st  " + userRankingModel.point + "pt";
            } else if (rank == 2) {
                rankingLabel.text = rank + "nd  " + userRankingModel.point + "pt";
            } else if (rank == 3) {
                rankingLabel.text = rank + "rd  " + userRankingModel.point + "pt";
            } else {
                rankingLabel.text = rank + "th  " + userRankingModel.point + "pt";
            }
        }
        Garveto.MasterRankingRewardPointListModel.MasterRankingRewardPointModel pointModel = SingletonMonoBehaviour<MasterRankingRewardPointListModel>.Instance.GetNext(masterRankingModel.rankingId, userRankingModel.point);
        // GetNext is given the current points; a returned point of 0 is treated as no further
        // reward threshold and shows completion, otherwise the label reads something like "Next...
        // 500pt".
        if (pointModel.point == 0) {
            nameLabel.text = "コンプリート！";
        } else {
            nameLabel.text = "Next... " + pointModel.point + "pt";
        }
        // Both textures are assigned in callbacks, so the banner and point images can appear after
        // Start has returned.
        SingletonMonoBehaviour<AssetDownload>.Instance.SetRankingBanner(masterRankingModel.bannerId, (Texture texture) => {
            bannerSprite.mainTexture = texture;
        });
        SingletonMonoBehaviour<AssetDownload>.Instance.SetRankingPoint(masterRankingModel.pointImageId, (Texture texture) => {
            pointSprite.mainTexture = texture;
        });
    }

    private void Update () {
    }

    public void RankingButtonEvent () {
        if (onPress) {
            return;
        }
        onPress = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // The loading overlay stays on until the success callback set up in connect hides it.
        SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
        StartCoroutine(connect());
    }

    public void RankingRewardButtonEvent () {
        if (onPress) {
            return;
        }
        onPress = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        Instantiate(Resources.Load("UIDialogRankingRewardRankingList"));
        SingletonMonoBehaviour<StateDialogRankingRewardRankingList>.Instance.callback = () => {
            onPress = false;
        };
    }

    public void PointRewardButtonEvent () {
        if (onPress) {
            return;
        }
        onPress = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        Instantiate(Resources.Load("UIDialogRankingRewardPointList"));
        SingletonMonoBehaviour<StateDialogRankingRewardPointList>.Instance.callback = () => {
            onPress = false;
        };
    }

    public void RankingMapButtonEvent () {
        if (onPress) {
            return;
        }
        onPress = true;
        SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
        SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
    }

    public void HelpButtonEvent () {
        if (onPress) {
            return;
        }
        onPress = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // The URL is set on GameController before the web view dialog is instantiated.
        SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game-api.example/lm/webview/how_to_play/ranking.php";
        Instantiate(Resources.Load("UIDialogWebView"));
        SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
        SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "あそびかた";
        SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () => {
            onPress = false;
        };
    }

    /// <summary>
    /// Posts the ranking_start command with the common form fields and waits for the reply. The
    /// success and resend callbacks are installed before ParseResponse is handed the response text,
    /// so they are in place while it runs. A resend starts a new connect while onPress stays set.
    /// Success hides the overlay and opens the ranking list dialog, whose callback finally clears
    /// onPress.
    /// </summary>
    private IEnumerator connect () {
        WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("ranking_start");
        WWW www = new WWW("https://game-api.example/lm/end_point.php", wwwForm);
        yield return www;
        SingletonMonoBehaviour<Model>.Instance.callback = () => {
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
            Instantiate(Resources.Load("UIDialogRankingList"));
            SingletonMonoBehaviour<StateDialogRankingList>.Instance.callback = () => {
                onPress = false;
            };
        };
        SingletonMonoBehaviour<Model>.Instance.resendCallback = () => {
            StartCoroutine(connect());
        };
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);        
    }

    /// <summary>
    /// Frees assets that are no longer referenced once this screen is destroyed.
    /// </summary>
    private void OnDestroy () {
        Resources.UnloadUnusedAssets();
    }
}
