/*
 * Runs the crane selection screen. It keeps a selected "stock" entry from the scheduled search
 * list held by MasterSearchListModel and shows that entry's banner, period, cost and two play
 * buttons. The player moves through the list by swiping or by the side buttons, and the list wraps
 * around at both ends. Each move has two steps: the Left/Right button events change the stock and
 * play a start animation, then the matching End events redraw the contents and play an end
 * animation. A play button stores its side and play count, and SearchEvent checks capacity,
 * period, draw limit and balance before connect posts the request; once the server reply is
 * handled, the crane animation plays and CraneAnimationEndEvent loads the result scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// A singleton screen controller. Awake destroys any second copy, so every other script that
/// reaches it through Instance gets the first one.
/// </summary>
public class StateSearch : SingletonMonoBehaviour<StateSearch>
{
    [SerializeField]
    public Animation animations;
    [SerializeField]
    private UILabel titleLabel;
    [SerializeField]
    private GameObject craneObjects;
    [SerializeField]
    private GameObject listObject;
    [SerializeField]
    private GameObject currencyAmountObjects;
    [SerializeField]
    private GameObject currencyCrystalSprite;
    [SerializeField]
    private UITexture searchTicketImage;
    [SerializeField]
    private UILabel currencyAmountLabel;
    [SerializeField]
    private UITexture bannerSprite;
    [SerializeField]
    private GameObject limitObject;
    [SerializeField]
    private UILabel openLabel;
    [SerializeField]
    private UILabel closeLabel;
    [SerializeField]
    private GameObject recommendButton;
    [SerializeField]
    private UILabel descriptionLabel;
    [SerializeField]
    private GameObject upperButton;
    [SerializeField]
    private GameObject upperBalloon;
    [SerializeField]
    private UILabel upperBalloonLabel;
    [SerializeField]
    private UILabel upperCountLabel;
    [SerializeField]
    private UISprite upperCurrencySprite;
    [SerializeField]
    private UITexture upperSearchTicketImage;
    [SerializeField]
    private UILabel upperAmountLabel;
    [SerializeField]
    private GameObject underButton;
    [SerializeField]
    private GameObject underBalloon;
    [SerializeField]
    private UILabel underBalloonLabel;
    [SerializeField]
    private UILabel underCountLabel;
    [SerializeField]
    private UISprite underCurrencySprite;
    [SerializeField]
    private UITexture underSearchTicketImage;
    [SerializeField]
    private UILabel underAmountLabel;

    /// <summary>
    /// The user's map model, read once in Start. Its crystal and point balances are used both for
    /// the special crystal amount label and for the affordability checks in SearchEvent.
    /// </summary>
    private Garveto.UserMapModel.MapModel userMapModel;
    /// <summary>
    /// Only the entries that GetInSchedule returns. Its order sets the order used for left/right
    /// navigation, and index 0 is the fallback whenever the stock is unset or missing from the
    /// list.
    /// </summary>
    private List<Garveto.MasterSearchListModel.MasterSearchModel> masterSearchListModel = new List<Garveto.MasterSearchListModel.MasterSearchModel>();
    /// <summary>
    /// The play count for the button just pressed. UpperButtonEvent or UnderButtonEvent set it
    /// right before SearchEvent multiplies costAmount by it.
    /// </summary>
    private int lotteryCount;
    /// <summary>
    /// Either "upper" or "under", set by the button events. connect encrypts it and sends it as
    /// button_position.
    /// </summary>
    private string buttonPosition = string.Empty;

    /// <summary>
    /// A shared tap gate. It is set while a dialog or request is pending and cleared only by the
    /// dialog callbacks, so other code must clear it too if it ends a flow early.
    /// </summary>
    public bool onPress = false;
    /// <summary>
    /// Marks that a press has begun and that positionX holds its starting x. This lets Update act
    /// once on press and once on release.
    /// </summary>
    private bool touchFlag = false;
    private float positionX;
    /// <summary>
    /// The minimum horizontal travel in screen pixels between press and release that counts as a
    /// swipe.
    /// </summary>
    private float slideDistance = 50.0f;
    /// <summary>
    /// The band of scaled world y, from -400 to 400, where a swipe may change the selection.
    /// Releases above or below it are ignored.
    /// </summary>
    private float slideUpperPosition = 400.0f;
    private float slideUnderPosition = -400.0f;
    /// <summary>
    /// The tutorial guide instance. While it is not null, navigation and play input are blocked,
    /// and its queued callback destroys it.
    /// </summary>
    private GameObject guide;

    public void Awake()
    {
        // When a second copy of this screen exists, the new one removes itself and skips the rest
        // of its setup.
        if (this != SingletonMonoBehaviour<StateSearch>.Instance)
        {
            Destroy(gameObject);
            return;
        }
    }

    void Start()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("search");
        SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
        SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
        SingletonMonoBehaviour<StateFooter>.Instance.SetSearchAnimation(true);
        SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "他の地域でしか入手できないキャラクターが見つかるかも？";

        // The user map is loaded before setContents runs, because the special crystal case reads
        // userMapModel.crystal.
        userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false);

        // Both branches below read index 0 of this list, so the schedule must have at least one
        // entry or Start throws.
        masterSearchListModel = SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetInSchedule();

        upperButton.SetActive(false);
        underButton.SetActive(false);
        upperBalloon.SetActive(false);
        underBalloon.SetActive(false);

        // A searchId of 0 means no stock has been chosen yet, so the first scheduled entry becomes
        // the stock.
        if (SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().searchId == 0)
        {
            SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.SetStock(masterSearchListModel[0].searchId);
        }
        else
        {
            //在庫がサーバーに存在するか
            bool checker = false;
            // Checks that the saved stock is still scheduled. If it is not, the first entry
            // replaces it, so the navigation and setContents always work on a listed entry.
            foreach (Garveto.MasterSearchListModel.MasterSearchModel model in masterSearchListModel)
            {
                if (SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().searchId == model.searchId)
                {
                    checker = true;
                    break;
                }
            }

            //ないならリセット
            if (!checker)
            {
                SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.SetStock(masterSearchListModel[0].searchId);
            }
        }


        // Draws the screen after the stock has been validated, so every panel reflects the entry
        // the player will actually play.
        setContents();

        // The crane stays hidden until connect's success callback shows it and starts its
        // animation.
        craneObjects.SetActive(false);

        // The tutorial runs only on the first visit. The flag is saved before the guide is built,
        // so later visits skip it.
        if (!SingletonMonoBehaviour<LocalData>.Instance.GetTutorialSearch())
        {
            SingletonMonoBehaviour<LocalData>.Instance.SetTutorialSearch();
            setTutorial();
        }
    }

    void Update()
    {
        // On the first frame the button is held, the starting x is recorded once. Later held
        // frames leave it unchanged.
        if (Input.GetMouseButton(0) && !touchFlag)
        {
            touchFlag = true;
            positionX = Input.mousePosition.x;
        }

        // On release, the horizontal travel decides the direction. For example, a press at x=100
        // released at x=180 is a travel of 80, which is over 50, so LeftButtonEvent selects the
        // previous entry. A release at x=20 is a travel of -80, which goes to RightButtonEvent.
        if (!Input.GetMouseButton(0) && touchFlag)
        {
            touchFlag = false;

            // A rightward drag over the threshold steps to the previous entry, once the release
            // point passes the vertical band check below.
            if (slideDistance < (Input.mousePosition.x - positionX))
            {
                //スライド感度
                var worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition).y / 0.00176f;

                //ここからスライド禁止エリア
                if (slideUpperPosition < worldPoint)
                {
                    // A release above the scaled band ends this frame's handling, so no selection
                    // change happens.
                    return;
                }

                //ここからスライド禁止エリア
                if (worldPoint < slideUnderPosition)
                {
                    return;
                }

                LeftButtonEvent();
            }
            // A leftward drag over the threshold steps to the next entry. Both drag directions
            // cannot exceed 50 on the same release, so at most one branch runs.
            if (slideDistance < (positionX - Input.mousePosition.x))
            {
                //スライド感度
                var worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition).y / 0.00176f;

                //ここからスライド禁止エリア
                if (slideUpperPosition < worldPoint)
                {
                    return;
                }

                //ここからスライド禁止エリア
                if (worldPoint < slideUnderPosition)
                {
                    return;
                }

                // Goes through the same guards as the on-screen right button, so a swipe during an
                // animation, the tutorial or the recommend dialog has no effect.
                RightButtonEvent();
            }
        }
    }

    /// <summary>
    /// Builds the guide prefab and enqueues two messages on StateGuide's static queue. Only the
    /// second enqueue sets a callback, and that callback destroys the guide, which unblocks input.
    /// </summary>
    private void setTutorial()
    {
        guide = Instantiate(Resources.Load("UIGuide")) as GameObject;

        var guideModel = new StateGuide.GuideModel();
        // The pointer is placed at the origin, using the z depth that StateGuide supplies.
        guideModel.pointPosition = new Vector3(0f, 0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
        guideModel.pointScale = new Vector3(100f, 100f, 100f);
        guideModel.messagePosition = StateGuide.MessagePosition.Under;
        guideModel.message = "ここでは日本中にいる\nキャラクターをなかまに\nできるチャンス！";
        StateGuide.GuideQueue.Enqueue(guideModel);

        guideModel.message = "遠くへおでかけ\nできないときに\nやってみよう！";
        guideModel.callback = delegate ()
        {
            Destroy(guide);
        };
        StateGuide.GuideQueue.Enqueue(guideModel);
    }

    /// <summary>
    /// Redraws every panel from the current stock. It first clears the currency panel, then sets
    /// the banner, period, recommend button, description, the visibility of the buttons and
    /// balloons, the currency artwork by cost type, and finally the count and total-cost labels.
    /// </summary>
    private void setContents()
    {
        currencyAmountObjects.SetActive(false);
        currencyAmountLabel.text = string.Empty;

        var searchModel = SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock();

        // The name of the current banner texture is blanked before the new banner is requested.
        // The texture itself is replaced only when the download callback runs.
        if (bannerSprite.mainTexture != null) { bannerSprite.mainTexture.name = string.Empty; }
        SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetSearchBanner(searchModel.bannerId, delegate (Texture texture)
        {
            bannerSprite.mainTexture = texture;
        });

        // 表示判定
        limitObject.SetActive(false);
        // int.MaxValue in closeAt is treated as having no end, so the period panel with open and
        // close times appears only for entries with a real closing time.
        if (searchModel.closeAt < int.MaxValue)
        {
            limitObject.SetActive(true);
            openLabel.text = TimeUtil.UnixTimeToDateTime(searchModel.openAt).ToString("M月d日 HH:mm:ss");
            closeLabel.text = TimeUtil.UnixTimeToDateTime(searchModel.closeAt).ToString("M月d日 HH:mm:ss");
        }

        // おすすめ表示判定
        recommendButton.SetActive((0 < searchModel.recommendCharacterIds.Count));

        descriptionLabel.text = searchModel.description;

        // Each button or balloon appears only when its count is positive, so an entry with
        // upperLotteryCount 0 hides the upper button.
        upperButton.SetActive((0 < searchModel.upperLotteryCount));
        underButton.SetActive((0 < searchModel.underLotteryCount));
        upperBalloon.SetActive((0 < searchModel.upperSpecialCount));
        underBalloon.SetActive((0 < searchModel.underSpecialCount));

        // The cost type picks the artwork and title. 1 is points, 2 is crystal, 3 is a per-search
        // ticket, and 4 is special crystal. Only cases 3 and 4 show the balance panel. Any other
        // value leaves the sprites as they were.
        switch (searchModel.costType)
        {
            case 2: // Crystal
                upperCurrencySprite.gameObject.SetActive(true);
                upperSearchTicketImage.gameObject.SetActive(false);
                underCurrencySprite.gameObject.SetActive(true);
                underSearchTicketImage.gameObject.SetActive(false);

                titleLabel.text = "クリスタルクレーン";

                upperCurrencySprite.spriteName = "Crystal_32";
                underCurrencySprite.spriteName = "Crystal_32";
                break;
            case 1: // Point
                upperCurrencySprite.gameObject.SetActive(true);
                upperSearchTicketImage.gameObject.SetActive(false);
                underCurrencySprite.gameObject.SetActive(true);
                underSearchTicketImage.gameObject.SetActive(false);

                upperCurrencySprite.spriteName = "Point_32";
                underCurrencySprite.spriteName = "Point_32";
                titleLabel.text = "マイルクレーン";
                break;
            case 3: // SearchTicket
                currencyAmountObjects.SetActive(true);
                currencyCrystalSprite.SetActive(false);
                searchTicketImage.gameObject.SetActive(true);
                // The ticket image and its owned amount are both keyed by this entry's searchId,
                // so each search shows its own ticket.
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetSearchTicket(searchModel.searchId, delegate (Texture texture)
                {
                    searchTicketImage.mainTexture = texture;
                });

                var ticketModel = SingletonMonoBehaviour<Garveto.UserSearchTicketListModel>.Instance.Get(searchModel.searchId);
                currencyAmountLabel.text = ticketModel.amount.ToString();

                upperCurrencySprite.gameObject.SetActive(false);
                upperSearchTicketImage.gameObject.SetActive(true);
                underCurrencySprite.gameObject.SetActive(false);
                underSearchTicketImage.gameObject.SetActive(true);

                // The upper ticket texture is cleared first, so the previous entry's ticket is not
                // shown while the download is pending.
                upperSearchTicketImage.mainTexture = null;

                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetSearchTicket(SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().searchId, delegate (Texture texture)
                {
                    upperSearchTicketImage.mainTexture = texture;
                });

                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetSearchTicket(SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().searchId, delegate (Texture texture)
                {
                    underSearchTicketImage.mainTexture = texture;
                });

                titleLabel.text = "チケットクレーン";
                break;
            case 4: // SpecialCrystal
                currencyAmountObjects.SetActive(true);
                currencyCrystalSprite.SetActive(true);
                searchTicketImage.gameObject.SetActive(false);
                // Special crystal shows only userMapModel.crystal, which matches the balance that
                // SearchEvent checks for cost type 4.
                currencyAmountLabel.text = userMapModel.crystal.ToString();

                upperCurrencySprite.gameObject.SetActive(true);
                upperSearchTicketImage.gameObject.SetActive(false);
                underCurrencySprite.gameObject.SetActive(true);
                underSearchTicketImage.gameObject.SetActive(false);

                titleLabel.text = "スペシャルクリスタルクレーン";

                upperCurrencySprite.spriteName = "Crystal_32";
                underCurrencySprite.spriteName = "Crystal_32";
                break;
            default:
                break;
        }

        upperBalloonLabel.text = searchModel.upperBalloon;
        underBalloonLabel.text = searchModel.underBalloon;

        upperCountLabel.text = searchModel.upperLotteryCount + "プレイ";
        underCountLabel.text = searchModel.underLotteryCount + "プレイ";

        // The total shown is the unit cost times the play count. For example, costAmount 5 with
        // upperLotteryCount 10 shows "× 50".
        upperAmountLabel.text = "× " + (searchModel.costAmount * searchModel.upperLotteryCount);
        underAmountLabel.text = "× " + (searchModel.costAmount * searchModel.underLotteryCount);
    }

    /// <summary>
    /// Steps the stock back one entry, wrapping to the end. It is ignored while an animation is
    /// playing, while the guide exists, or while the recommend dialog is open. The stock changes
    /// here, but the screen is redrawn only when SearchSelectLeftEndEvent runs.
    /// </summary>
    public void LeftButtonEvent()
    {
        if (animations.isPlaying) { return; }
        if (guide != null) { return; }
        if (SingletonMonoBehaviour<StateDialogSearchRecommend>.Instance != null) { return; }

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

        animations.PlayQueued("SearchSelectLeftStart", QueueMode.PlayNow);

        // i ends up as the stock's index in the list. For a 3-entry list with the stock at index
        // 0, the stock becomes index 2; at index 2, it becomes index 1.
        var i = 0;

        Garveto.MasterSearchListModel.MasterSearchModel stock = SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock();
        foreach (Garveto.MasterSearchListModel.MasterSearchModel model in masterSearchListModel)
        {
            if (stock.searchId == model.searchId) { break; }
            i++;
        }

        if (i == 0)
        {
            SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.SetStock(masterSearchListModel[masterSearchListModel.Count - 1].searchId);
        }
        else
        {
            SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.SetStock(masterSearchListModel[i - 1].searchId);
        }
    }

    /// <summary>
    /// Redraws the screen for the stock that LeftButtonEvent already changed, then plays the
    /// closing half of the slide.
    /// </summary>
    public void SearchSelectLeftEndEvent()
    {
        setContents();

        animations.PlayQueued("SearchSelectLeftEnd", QueueMode.PlayNow);
    }

    /// <summary>
    /// The mirror of LeftButtonEvent. It steps forward and wraps from the last entry to index 0, so
    /// with 3 entries, index 2 goes to 0 and index 0 goes to 1.
    /// </summary>
    public void RightButtonEvent()
    {
        if (animations.isPlaying) { return; }
        if (guide != null) { return; }
        if (SingletonMonoBehaviour<StateDialogSearchRecommend>.Instance != null) { return; }

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

        animations.PlayQueued("SearchSelectRightStart", QueueMode.PlayNow);

        var i = 0;

        Garveto.MasterSearchListModel.MasterSearchModel stock = SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock();
        foreach (Garveto.MasterSearchListModel.MasterSearchModel model in masterSearchListModel)
        {
            if (stock.searchId == model.searchId) { break; }
            i++;
        }

        if (i == (masterSearchListModel.Count - 1))
        {
            SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.SetStock(masterSearchListModel[0].searchId);
        }
        else
        {
            SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.SetStock(masterSearchListModel[i + 1].searchId);
        }
    }

    /// <summary>
    /// Redraws the screen for the stock that RightButtonEvent chose, then finishes the slide
    /// animation.
    /// </summary>
    public void SearchSelectRightEndEvent()
    {
        setContents();

        animations.PlayQueued("SearchSelectRightEnd", QueueMode.PlayNow);
    }

    /// <summary>
    /// Resets the list's x and z to 0 and keeps its y, so the list returns to horizontal centre
    /// after a slide.
    /// </summary>
    public void MoveEndEvent()
    {
        Vector3 pos = new Vector3(0.0f, listObject.transform.localPosition.y, 0.0f);
        listObject.transform.localPosition = pos;
    }

    /// <summary>
    /// Opens the recommend dialog once. onPress stays set until the dialog's callback clears it,
    /// and the dialog's Instance also blocks navigation while it exists.
    /// </summary>
    public void RecommendButtonEvent()
    {
        if (onPress) { return; }
        onPress = true;

        Instantiate(Resources.Load("UIDialogSearchRecommend"));
        SingletonMonoBehaviour<StateDialogSearchRecommend>.Instance.callback = delegate ()
        {
            onPress = false;
        };
    }

    /// <summary>
    /// Records the upper side and its play count from the current stock before the shared checks in
    /// SearchEvent use them.
    /// </summary>
    public void UpperButtonEvent()
    {
        buttonPosition = "upper";
        lotteryCount = SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().upperLotteryCount;
        SearchEvent();
    }

    public void UnderButtonEvent()
    {
        buttonPosition = "under";
        lotteryCount = SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().underLotteryCount;
        SearchEvent();
    }

    /// <summary>
    /// Runs the checks in order: the guide, the tap gate, character capacity, open time, close
    /// time, the draw limit, and then balance by cost type. The first failing check shows a dialog
    /// whose callback clears onPress. When every check passes, onPress stays set and connect starts
    /// with the loading overlay shown.
    /// </summary>
    public void SearchEvent()
    {
        if (guide != null) { return; }
        if (onPress) { return; }
        onPress = true;

        // Too many characters sends the player to the character menu through the dialog callback
        // instead of allowing a play.
        if (userMapModel.characterCapacity < SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetAll().Count)
        {
            Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "なかまの家がいっぱいだよ\n\nなかまとおわかれするか\n家を拡張してね";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
            {
                onPress = false;
                SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
                SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterMenu, 0.5f);
            };
            return;
        }

        // openAt が有効で開催中じゃないと危険
        if (SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().openAt != 0)
        {
            if (TimeUtil.GetUnixTimeNow() < SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().openAt)
            {
                Instantiate(Resources.Load("UIDialog"));
                SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クレーン開催期間が終わったよ\n\nリロードしてね";
                SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
                {
                    onPress = false;
                };
                return;
            }
        }

        // closeAt が有効で開催中じゃないと危険
        if (SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().closeAt != 0)
        {
            if (SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().closeAt < TimeUtil.GetUnixTimeNow())
            {
                Instantiate(Resources.Load("UIDialog"));
                SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クレーン開催期間が終わったよ\n\nリロードしてね";
                SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
                {
                    onPress = false;
                };
                return;
            }
        }

        // ドロー回数制限に達したらおっけーしない
        if (SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().drawLimitCount != 0)
        {
            var drawModel = SingletonMonoBehaviour<Garveto.UserSearchListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().searchId);
            if (SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().drawLimitCount <= drawModel.drawCount)
            {
                Instantiate(Resources.Load("UIDialog"));
                SingletonMonoBehaviour<StateDialog>.Instance.message.text = "制限回数に達したよ";
                SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
                {
                    onPress = false;
                };
                return;
            }
        }

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

        switch (SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().costType)
        {
            case 2: // Crystal
                // The crystal type may spend free and paid crystal together. For example, crystal
                // 30 plus crystalFree 20 covers costAmount 10 times 5 plays, which is 50.
                if ((userMapModel.crystal + userMapModel.crystalFree) >= SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().costAmount * lotteryCount)
                {
                    SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
                    StartCoroutine(connect());
                }
                else
                {
                    Instantiate(Resources.Load("UIDialog"));
                    SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クリスタルがたりないよ\nおみせで手に入れてね";
                    SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
                    {
                        onPress = false;
                    };
                }
                break;
            case 1: // Point
                if (userMapModel.point >= SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().costAmount * lotteryCount)
                {
                    SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
                    StartCoroutine(connect());
                }
                else
                {
                    Instantiate(Resources.Load("UIDialog"));
                    SingletonMonoBehaviour<StateDialog>.Instance.message.text = "マイルがたりないよ\nなかまとおわかれするか\nマスター情報をシェアしてね";
                    SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
                    {
                        onPress = false;
                    };
                }
                break;
            case 3: // SearchTicket
                var ticketModel = SingletonMonoBehaviour<Garveto.UserSearchTicketListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().searchId);
                if ((SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().costAmount * lotteryCount) <= ticketModel.amount)
                {
                    SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
                    StartCoroutine(connect());
                }
                else
                {
                    Instantiate(Resources.Load("UIDialog"));
                    SingletonMonoBehaviour<StateDialog>.Instance.message.text = "チケットが不足しているよ";
                    SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
                    {
                        onPress = false;
                    };
                }
                break;
            case 4: // SpecialCrystal
                // The special crystal type counts only userMapModel.crystal. With crystal 30, the
                // same cost of 50 is refused here even when free crystal is available.
                if (userMapModel.crystal >= SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().costAmount * lotteryCount)
                {
                    SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
                    StartCoroutine(connect());
                }
                else
                {
                    Instantiate(Resources.Load("UIDialog"));
                    SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クリスタルがたりないよ\nおみせで手に入れてね";
                    SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
                    {
                        onPress = false;
                    };
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Posts the stock's searchId and the chosen side, both passed through EncryptRJ256, and waits
    /// for the reply. It then gives the raw text to Model.ParseResponse, with the success and
    /// resend callbacks already assigned so they are in place when ParseResponse runs.
    /// </summary>
    private IEnumerator connect()
    {
        var form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("search_save");
        form.AddField("search_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<Garveto.MasterSearchListModel>.Instance.GetStock().searchId.ToString()));
        form.AddField("button_position", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(buttonPosition));

        WWW www = new WWW("https://api.example/lm/end_point.php", form);
        yield return www;

        SingletonMonoBehaviour<Model>.Instance.callback = delegate ()
        {
            // When the reply has a user_character_stock object, it is stored as the search result
            // list for the result scene to use.
            var json = Json.Deserialize(www.text) as Dictionary<string, object>;

            if (json.ContainsKey("user_character_stock"))
            {
                Dictionary<string, object> model = (Dictionary<string, object>)json["user_character_stock"];
                SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetSearchResultList(model);
            }

            // Hides the loading overlay, header and footer, then shows the crane and starts its
            // animation. The scene change to the results waits for CraneAnimationEndEvent.
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
            SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(false);
            SingletonMonoBehaviour<GameController>.Instance.setFooterObject(false);
            craneObjects.SetActive(true);
            animations.PlayQueued("CraneAnimationStart", QueueMode.PlayNow);
        };

        SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate ()
        {
            // A resend restarts the whole coroutine, which rebuilds the form from the current
            // stock and buttonPosition.
            StartCoroutine(connect());
        };

        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
    }

    /// <summary>
    /// Moves to the result scene with a 0.5 second fade after the crane animation ends.
    /// </summary>
    public void CraneAnimationEndEvent()
    {
        SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.SearchResult, 0.5f);
    }

    private void OnDestroy()
    {
        // Removes the guide's StateGuide object when this screen is destroyed, then asks Unity to
        // unload assets that are no longer referenced.
        if (SingletonMonoBehaviour<StateGuide>.Instance != null) { Destroy(SingletonMonoBehaviour<StateGuide>.Instance.gameObject); }
        Resources.UnloadUnusedAssets();
    }
}
