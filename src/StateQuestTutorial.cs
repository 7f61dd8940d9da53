/*
 * Runs a scripted three-battle tutorial as a state machine over tutorialSubState, and it starts
 * only when the user map's tutorialProgress is 3. Update runs the current sub-state each frame.
 * Action states queue board banners, camera moves and StateGuide messages, then switch to Wait at
 * once so they do not repeat. The flow moves on only when something assigns the next state: a
 * callback attached to a queued board banner or guide message, or a call to StateChange during one
 * of the three wait states. The last step stores the four quest characters as the before-result
 * models and starts StateQuest.connect.
 */
using UnityEngine;

public class StateQuestTutorial : SingletonMonoBehaviour<StateQuestTutorial> {
    /// <summary>
    /// Finger hint animation shared by the addition, multiplication and four-number steps. Start
    /// hides it, and guide callbacks show and play it.
    /// </summary>
    [SerializeField]
    private Animation tutorialFingerAnimationNumber2Addition1;
    /// <summary>
    /// Public, so other components can read and set it. None means there is no tutorial, and Update
    /// then does nothing.
    /// </summary>
    public TutorialSubState tutorialSubState = TutorialSubState.None;

    // Use this for initialization
    void Start () {
        // Kept hidden until a guide callback plays it, so it never shows outside those hints.
        tutorialFingerAnimationNumber2Addition1.gameObject.SetActive(false);

        // Only tutorialProgress 3 starts the tutorial. Any other value leaves it in None, so
        // Update never enters updateTutorial.
        if (SingletonMonoBehaviour<StateQuest>.Instance.userMapModel.tutorialProgress == 3) {
            tutorialSubState = TutorialSubState.BattleStart;
        } else {
            tutorialSubState = TutorialSubState.None;
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Polled every frame. Each action state below sets Wait before it returns, so it runs only
        // on the frame it is entered.
        if (IsTutorial()) {
            updateTutorial();
        }
	}

    /// <summary>
    /// True in every state except None, including Wait. Callers therefore see the tutorial as
    /// running while it waits on guides or board banners.
    /// </summary>
    public bool IsTutorial() {
        return tutorialSubState != TutorialSubState.None;
    }

    private void updateTutorial() {
        switch (tutorialSubState) {
            case TutorialSubState.BattleStart:
                SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("quest");
                SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("quest_voice_ready_start");
                SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
                // The banner marks the first of three outings. The callback passed with it returns
                // the camera, creates the guide UI from the UIGuide resource and queues the intro
                // messages.
                SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue("おでかけ : 1 / 3", () => {
                    SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToDefaultPosition();
                    // The guide UI is instantiated only here. Later states enqueue on StateGuide
                    // and read StateGuide.Instance.positionZ without creating it again.
                    Instantiate(Resources.Load("UIGuide"));

                    var m = new StateGuide.GuideModel();
                    // Origin with scale 100 is the setting these steps use for messages that do
                    // not point at the numbers. Pointing steps use a scale of about 1.5 to 2 near
                    // (13, -150).
                    m.pointPosition = new Vector3(0, 0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                    m.pointScale = new Vector3(100, 100, 100);
                    m.messagePosition = StateGuide.MessagePosition.Under;
                    m.message = "このせかいでは\n「すうじあそび」が\n流行ってるんだ";
                    StateGuide.GuideQueue.Enqueue(m);
                    var m2 = new StateGuide.GuideModel();
                    m2.pointPosition = new Vector3(0, 0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                    m2.pointScale = new Vector3(100, 100, 100);
                    m2.messagePosition = StateGuide.MessagePosition.Under;
                    m2.message = "数字を組み合わせて\n10をつくる";
                    StateGuide.GuideQueue.Enqueue(m2);
                    m2.message = "これだけ覚えよう！";
                    // Only the last message of this batch carries a callback, and it moves the
                    // flow on to the addition step.
                    m2.callback = () => tutorialSubState = TutorialSubState.Number2_Addition_1;
                    StateGuide.GuideQueue.Enqueue(m2);
                });
                // Set now, before the board callback runs, so the next frame does not start this
                // step a second time.
                tutorialSubState = TutorialSubState.Wait;
                break;

            //「たとえば・・・」
            //「数字を長押し→上にスワイプして[+]を選択しよう」
            case TutorialSubState.Number2_Addition_1:
                SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
                SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue("あなたのターン", () => {
                    SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToDefaultPosition();

                    // battleCount follows the banner's outing number: 1 here, then 2 and 3 in the
                    // later steps.
                    SingletonMonoBehaviour<StateQuest>.Instance.battleCount = 1;
                    // Started on this component, so the coroutine stops if this object is disabled
                    // or destroyed.
                    StartCoroutine(SingletonMonoBehaviour<StateQuestNumber>.Instance.SetTutorialNumbers(0));

                    var m = new StateGuide.GuideModel();
                    m.pointPosition = new Vector3(13, -160, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                    m.pointScale = new Vector3(1.5f, 2, 1f);
                    m.messagePosition = StateGuide.MessagePosition.Upper;
                    m.message = "たとえば・・・";
                    // This callback starts the finger animation together with the hint about
                    // long-pressing a number and swiping up.
                    m.callback = () => {
                        tutorialFingerAnimationNumber2Addition1.gameObject.SetActive(true);
                        tutorialFingerAnimationNumber2Addition1.Play();
                    };
                    StateGuide.GuideQueue.Enqueue(m);
                    m.pointPosition = new Vector3(13, -160, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                    m.pointScale = new Vector3(1.5f, 2, 1f);
                    m.message = "数字を長押し\n→上にスワイプして\n[+]を選択しよう";
                    m.callback = () => { };
                    StateGuide.GuideQueue.Enqueue(m);
                    m.messagePosition = StateGuide.MessagePosition.None;
                    // The final entry has no message position. Its callback brings in the enemy
                    // and enters Number2_Addition_Wait, where the flow stays until StateChange is
                    // called.
                    m.callback = () => {
                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.AppearEnemy();
                        tutorialSubState = TutorialSubState.Number2_Addition_Wait;
                    };
                    StateGuide.GuideQueue.Enqueue(m);
                });
                tutorialSubState = TutorialSubState.Wait;
                break;

            // Idle until StateChange moves to Number2_Addition_2. FadeGuide also acts only in this
            // state and the other two wait states.
            case TutorialSubState.Number2_Addition_Wait:
                break;

            //「GOOD!もうひとつの数字を選択してみよう！」
            case TutorialSubState.Number2_Addition_2nd_Number:
                // Shows the GOOD prompt for choosing the second number. Its callback then returns
                // to Number2_Addition_Wait, so StateChange can still finish the step.
                var m3 = new StateGuide.GuideModel();
                m3.pointPosition = new Vector3(13, -150, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                m3.pointScale = new Vector3(1.5f, 1.5f, 1f);
                m3.messagePosition = StateGuide.MessagePosition.Under;
                m3.message = "GOOD!\nもうひとつの数字を\n選択してみよう！";
                m3.callback = () => {
                    tutorialSubState = TutorialSubState.Number2_Addition_Wait;
                };
                StateGuide.GuideQueue.Enqueue(m3);
                tutorialSubState = TutorialSubState.Wait;
                break;

            case TutorialSubState.Number2_Addition_2:
                // Score awards across the three battles are 100, 400 and 499, which add up to 999.
                SingletonMonoBehaviour<StateQuestScore>.Instance.AddScore(100);
                var m4 = new StateGuide.GuideModel();
                m4.pointPosition = new Vector3(0, 0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                m4.pointScale = new Vector3(100, 100, 100);
                m4.messagePosition = StateGuide.MessagePosition.Under;
                m4.message = "おめでとう！\n8 + 2 で\n10ができたね！";
                StateGuide.GuideQueue.Enqueue(m4);
                SingletonMonoBehaviour<StateGuide>.Instance.SetGuide(m4);
                m4.message = "10をつくると\n相手にダメージを\n与えられるよ！";
                // This callback leads into the multiplication battle.
                m4.callback = () => tutorialSubState = TutorialSubState.Number2_Multiplication_1;
                StateGuide.GuideQueue.Enqueue(m4);
                tutorialSubState = TutorialSubState.Wait;
                break;

            //「記号は[+]だけじゃないよ！」
            //「かけ算もあるんだ！」
            //「数字を長押し→下にスワイプして[×]を選択しよう」
            case TutorialSubState.Number2_Multiplication_1:
                SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
                SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue("おでかけ : 2 / 3", () => {
                    SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToDefaultPosition();

                    SingletonMonoBehaviour<StateQuest>.Instance.battleCount = 2;
                    // From the second battle on, enemy status is set before the numbers are laid
                    // out. The first battle only calls AppearEnemy.
                    SingletonMonoBehaviour<StateQuestEnemy>.Instance.SetEnemyStatus();
                    StartCoroutine(SingletonMonoBehaviour<StateQuestNumber>.Instance.SetTutorialNumbers(0));

                    var m = new StateGuide.GuideModel();
                    m.pointPosition = new Vector3(13, -150, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                    m.pointScale = new Vector3(1.5f, 1.5f, 1f);
                    m.messagePosition = StateGuide.MessagePosition.Upper;
                    m.message = "記号は[+]\nだけじゃないよ！";
                    StateGuide.GuideQueue.Enqueue(m);
                    m.message = "かけ算もあるんだ！";
                    StateGuide.GuideQueue.Enqueue(m);
                    m.message = "数字を長押し\n→下にスワイプして\n[×]を選択しよう";
                    // The same finger animation used for addition plays again here, for the
                    // swipe-down hint.
                    m.callback = () => {
                        tutorialFingerAnimationNumber2Addition1.gameObject.SetActive(true);
                        tutorialFingerAnimationNumber2Addition1.Play();
                    };
                    StateGuide.GuideQueue.Enqueue(m);
                    m.messagePosition = StateGuide.MessagePosition.None;
                    m.callback = () => {
                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.AppearEnemy();
                        tutorialSubState = TutorialSubState.Number2_Multiplication_Wait;
                    };
                    StateGuide.GuideQueue.Enqueue(m);
                });
                tutorialSubState = TutorialSubState.Wait;
                break;

            // Idle until StateChange moves to Number2_Multiplication_2.
            case TutorialSubState.Number2_Multiplication_Wait:
                break;

            //「GOOD!もうひとつの数字を選択してみよう！」
            case TutorialSubState.Number2_Multiplication_2nd_Number:
                // Same GOOD prompt as in the addition step. Its callback returns to
                // Number2_Multiplication_Wait.
                var m5 = new StateGuide.GuideModel();
                m5.pointPosition = new Vector3(13, -150, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                m5.pointScale = new Vector3(1.5f, 1.5f, 1f);
                m5.messagePosition = StateGuide.MessagePosition.Under;
                m5.message = "GOOD!\nもうひとつの数字を\n選択してみよう！";
                m5.callback = () => {
                    tutorialSubState = TutorialSubState.Number2_Multiplication_Wait;
                };
                StateGuide.GuideQueue.Enqueue(m5);
                tutorialSubState = TutorialSubState.Wait;
                break;

            case TutorialSubState.Number2_Multiplication_2:
                SingletonMonoBehaviour<StateQuestScore>.Instance.AddScore(400);
                var m6 = new StateGuide.GuideModel();
                m6.pointPosition = new Vector3(0, 0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                m6.pointScale = new Vector3(100, 100, 100);
                m6.messagePosition = StateGuide.MessagePosition.Under;
                m6.message = "その調子！なかまの属性と\n同じ色の数字を使うと\n攻撃UP！";
                // This callback leads into the four-number battle.
                m6.callback = () => tutorialSubState = TutorialSubState.Number4_1;
                StateGuide.GuideQueue.Enqueue(m6);
                tutorialSubState = TutorialSubState.Wait;
                break;

            // 「今度は数字が4つあるよ！」
            // 「1つずつ[+]を選択してみよう」
            case TutorialSubState.Number4_1:
                SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
                // Third and last outing of the tutorial.
                SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue("おでかけ : 3 / 3", () => {
                    SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToDefaultPosition();

                    SingletonMonoBehaviour<StateQuest>.Instance.battleCount = 3;
                    SingletonMonoBehaviour<StateQuestEnemy>.Instance.SetEnemyStatus();
                    StartCoroutine(SingletonMonoBehaviour<StateQuestNumber>.Instance.SetTutorialNumbers(0));

                    var m = new StateGuide.GuideModel();
                    m.pointPosition = new Vector3(13, -150, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                    m.pointScale = new Vector3(1.7f, 2, 1f);
                    m.messagePosition = StateGuide.MessagePosition.Upper;
                    m.message = "今度は数字が\n4つあるよ！";
                    StateGuide.GuideQueue.Enqueue(m);
                    m.pointPosition = new Vector3(13, -150, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                    m.pointScale = new Vector3(1.7f, 2, 1f);
                    m.message = "1つずつ[+]を\n選択してみよう";
                    StateGuide.GuideQueue.Enqueue(m);
                    m.messagePosition = StateGuide.MessagePosition.None;
                    // In this step the finger animation, the enemy and the wait state all start
                    // from one callback on the last queued entry.
                    m.callback = () => {
                        tutorialFingerAnimationNumber2Addition1.gameObject.SetActive(true);
                        tutorialFingerAnimationNumber2Addition1.Play();
                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.AppearEnemy();
                        tutorialSubState = TutorialSubState.Number4_Wait;
                    };
                    StateGuide.GuideQueue.Enqueue(m);
                });
                // Plays as soon as the step is entered, not after the board banner like the rest
                // of this step.
                SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("quest_boss");
                tutorialSubState = TutorialSubState.Wait;
                break;

            // Idle until StateChange moves to Number4_2.
            case TutorialSubState.Number4_Wait:
                break;

            // 「おめでとう！」 
            // 「4つの数字で10ができたね！」
            case TutorialSubState.Number4_2:
                // Reached from Number4_Wait through StateChange. The callback below leads to
                // BattleEnd.
                SingletonMonoBehaviour<StateQuestScore>.Instance.AddScore(499);
                var m8 = new StateGuide.GuideModel();
                m8.pointPosition = new Vector3(0, 0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                m8.pointScale = new Vector3(100, 100, 100);
                m8.messagePosition = StateGuide.MessagePosition.Under;
                m8.message = "おめでとう！\n4つの数字で\n10ができたね！";
                m8.callback = () => tutorialSubState = TutorialSubState.BattleEnd;
                StateGuide.GuideQueue.Enqueue(m8);
                tutorialSubState = TutorialSubState.Wait;
                break;

            // Final step, and it sets up no new battle. The callback on the last message ends the
            // tutorial flow.
            case TutorialSubState.BattleEnd:
                var m7 = new StateGuide.GuideModel();
                m7.pointPosition = new Vector3(0, 0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
                m7.pointScale = new Vector3(100, 100, 100);
                m7.messagePosition = StateGuide.MessagePosition.Under;
                m7.message = "数字を4つ使って\n10を作ると";
                StateGuide.GuideQueue.Enqueue(m7);
                m7.message = "コンボがつながって\nダメージ&スコアUP！";
                m7.callback = () => {
                    // Turns the loading indicator on first. The four character models are then
                    // copied into the before-result slots, and StateQuest.connect starts as a
                    // coroutine on this component.
                    SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
                    SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1 = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1;
                    SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2 = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2;
                    SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3 = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3;
                    SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4 = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4;
                    StartCoroutine(SingletonMonoBehaviour<StateQuest>.Instance.connect());
                };
                StateGuide.GuideQueue.Enqueue(m7);
                tutorialSubState = TutorialSubState.Wait;
                break;

            // Wait is left only when a callback or StateChange assigns a new state.
            case TutorialSubState.Wait:
                break;

            case TutorialSubState.None:
                break;
        }
    }

    /// <summary>
    /// Sets the guide's point texture to scale 100, the same scale as the non-pointing messages. It
    /// does this only in the three wait states; in any other state the call has no effect.
    /// </summary>
    public void FadeGuide()
    {
        if (tutorialSubState == TutorialSubState.Number2_Addition_Wait || tutorialSubState == TutorialSubState.Number2_Multiplication_Wait || tutorialSubState == TutorialSubState.Number4_Wait)
        {
            SingletonMonoBehaviour<StateGuide>.Instance.pointTexture.gameObject.transform.localScale = new Vector3(100, 100, 100);
        }
    }

    /// <summary>
    /// Completes whichever wait state is current. The checks are separate ifs, but each target
    /// state fails the later tests, so at most one transition happens per call. Example: from
    /// Number2_Multiplication_Wait it moves to Number2_Multiplication_2, and the Number4_Wait test
    /// then fails. In any other state, including Wait, nothing changes.
    /// </summary>
    public void StateChange()
    {
        if(tutorialSubState == TutorialSubState.Number2_Addition_Wait)
        {
            tutorialSubState = TutorialSubState.Number2_Addition_2;
        }
        if(tutorialSubState == TutorialSubState.Number2_Multiplication_Wait)
        {
            tutorialSubState = TutorialSubState.Number2_Multiplication_2;
        }
        if (tutorialSubState == TutorialSubState.Number4_Wait)
        {
            tutorialSubState = TutorialSubState.Number4_2;
        }
    }

    /// <summary>
    /// Values are listed in tutorial order. Wait is the holding state between steps, and None turns
    /// the tutorial off.
    /// </summary>
    public enum TutorialSubState
    {
        None,
        BattleStart,      //バトル開始
        Number2_Addition_1,   //↓ 足し算
        Number2_Addition_Wait,    //↓ 2つ目の数字を → 長押し → スワイプで足し算選択決定
        Number2_Addition_2nd_Number,  //↓ もうひとつの数字を選択しよう(GOOD!)
        Number2_Addition_2, //↓ 10を作ると相手にダメージを
        Number2_Multiplication_1,  //↓ かけ算
        Number2_Multiplication_Wait,  //↓ 2つ目の数字を → 長押し → スワイプでかけ算選択
        Number2_Multiplication_2nd_Number,  //↓ もうひとつの数字を選択しよう(GOOD!)
        Number2_Multiplication_2, //↓ 攻撃UP！
        Number4_1,    // 4つの数を使う時
        Number4_Wait,
        Number4_2,
        BattleEnd,
        Wait,
    }
}
