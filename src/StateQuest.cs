/*
 * Runs one quest as a state machine that advances once per frame. Update slides the two header
 * panels into place and, outside fades and the tutorial, calls updateQuestState. That method moves
 * questSubState through battle start, the player's timed turn, the enemy turn, a win or a loss,
 * and the end of the run. Most steps queue a board message and then park in Wait, so the next
 * state comes from that message's delegate. A loss offers a continue paid for by an ad or a
 * crystal, and a server request confirms it before the player's turn restarts. When every battle
 * is won, one of three coroutines posts the result and loads the matching result scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Holds the run state shared by the state machine, the button handlers and the network coroutines:
/// battle counters, the turn timer, the clear time and the dialog currently open.
/// </summary>
public class StateQuest : SingletonMonoBehaviour<StateQuest> {

	/// <summary>
	/// Sub-states of a quest run. Wait is the idle value, and updateQuestState does nothing in it.
	/// States that queue a board message switch to Wait at once, so each of them runs a single
	/// time.
	/// </summary>
	public enum QuestSubState
	{
		BattleStart,
		MyTurnStart,
		MyTurn,
		MyTurnEnd,
		EnemyTurnStart,
		EnemyTurn,
		EnemyTurnEnd,
		Win,
		Lose,
		RoadToNextBattle,
		BattleEnd,
		Wait,
	}
		
	[SerializeField] public Animation animations;
	[SerializeField] public AudioSource audioSourceDamage;
	[SerializeField] public UISprite shadowBackground;
	[SerializeField] private GameObject headerLeft;
	[SerializeField] private GameObject headerRight;
	[SerializeField] private UISprite userTimeGauge;
	/// <summary>
	/// Fetched in Start and again after each successful continue, so the crystal totals shown in
	/// the lose dialog are read fresh each time.
	/// </summary>
	public Garveto.UserMapModel.MapModel userMapModel;
	public QuestSubState questSubState;
	/// <summary>
	/// Per-character heal multipliers; initializeSkillWeight resets all four to 1.0 at every turn
	/// start.
	/// </summary>
	public float character1HealWeight = 1.0f;
	public float character2HealWeight = 1.0f;
	public float character3HealWeight = 1.0f;
	public float character4HealWeight = 1.0f;
	/// <summary>
	/// One-based index of the current battle. Win increments it until it equals battleCountMax, and
	/// the boss music starts on the increment that makes the two equal.
	/// </summary>
	public int battleCount = 1;
	/// <summary>
	/// Turn budget: the sum of the four characters' time values, or comboChallengeUsetTime during a
	/// combo challenge. checkTime divides it by the quest difficulty squared.
	/// </summary>
	public int userTime;
	/// <summary>
	/// Real seconds spent in MyTurn across the whole run. It is sent to the server as a whole
	/// number and shown in the retire prompt.
	/// </summary>
	public float clearTime;
	/// <summary>
	/// Turn progress in units that grow three times faster than real seconds. It is zeroed at every
	/// turn start.
	/// </summary>
	public float turnTime;
	public int times;
	[SerializeField] private UISprite refreshSprite;
	public int battleCountMax;
	/// <summary>
	/// Set once a result save has started, so the BattleEnd board delegate cannot launch a second
	/// save. This class never clears it.
	/// </summary>
	private bool connectFlag;
	/// <summary>
	/// Blocks repeated continue requests. It is set before a continue coroutine starts and cleared
	/// only in that request's success callback.
	/// </summary>
	private bool onPress;
	/// <summary>
	/// The dialog object this class opened most recently. MyTurnEnd and BattleEnd destroy it if it
	/// is still set, and several dialog callbacks set it back to null.
	/// </summary>
	public GameObject Dialog;
	/// <summary>
	/// Fixed turn budget for combo challenges. With difficulty 1 it gives a maxTime of 500, which
	/// turnTime reaches after about 167 real seconds.
	/// </summary>
	private int comboChallengeUsetTime = 500;
	/// <summary>
	/// Seconds since the last refresh. It drives the refresh sprite's fade-in over the first second
	/// and its fade-out over the second.
	/// </summary>
	private float refreshTime;
	/// <summary>
	/// True from a refresh until its fade finishes, which blocks another refresh during that
	/// window.
	/// </summary>
	private bool refreshFlag;
	/// <summary>
	/// While this is true, Update rewrites the retire prompt every frame so that the elapsed time
	/// it shows stays current.
	/// </summary>
	private bool isRetireDialog;

	void Awake()
	{
		// Only the instance returned by the singleton accessor survives. Any other copy destroys
		// its whole GameObject and returns here.
		if( this != Instance){
			Destroy( this.gameObject );
			return;
		}
	}

	/// <summary>
	/// Prepares the quest scene. Start leaves questSubState at Wait, so the state machine does
	/// nothing until a caller sets another state.
	/// </summary>
	void Start()
	{
		// 不要なアセット削除
		Resources.UnloadUnusedAssets();
		// After the unused assets are unloaded, the downloader's atlas list is cleared as well.
		SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.ClearAtlasList();

		// オブジェクトの初期化
		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(false);
		// Together with the header, the footer, background sprite and dust particles are hidden
		// for the quest. OnDestroy turns the background and dust back on, but not the header or
		// footer.
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(false);
		SingletonMonoBehaviour<GameController>.Instance.SetBackgroundSprite(false);
		SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(false);

		// キャラクター情報の設定
		this.userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get( false );

		// 移動前のランクと経験値を記憶
		SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.StockScore = 0;
		// StockScore is zeroed and the rank and experience held before the quest are stored here,
		// so those values survive the result save. BattleEnd later fills StockScore with the final
		// score.
		SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.StockRank = this.userMapModel.rank;
		SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.StockExp = this.userMapModel.nowExp;

		// シャドウの初期化
		this.shadowBackground.gameObject.SetActive( true );
		// The shadow overlay is switched on but made fully transparent: its colour channels are
		// kept and alpha is set to 0.
		this.shadowBackground.color = new Color( this.shadowBackground.color.r, this.shadowBackground.color.g, this.shadowBackground.color.b, 0f );

		// ヘッダーの初期化
		this.headerLeft.transform.localPosition = new Vector3( -1000f, this.headerLeft.transform.localPosition.y, 0f );
		// Each header panel starts 1000 units off-screen on its own side, and Update slides it in.
		this.headerRight.transform.localPosition = new Vector3( 1000f, this.headerRight.transform.localPosition.y, 0f );

		// Resets skill icons, attack weights and heal weights, then hides the refresh sprite,
		// before any turn begins.
		this.initializeSkillWeight();
		this.initializeRefresh();

		// 処理を開始する
		this.questSubState = QuestSubState.Wait;
	}

	/// <summary>
	/// Each frame runs in this order: update the retire prompt text, move the headers, then step
	/// the quest state. The state step is skipped while a fade runs or the tutorial is active, but
	/// header motion still runs during fades.
	/// </summary>
	void Update()
	{
		if( this.isRetireDialog ){
			SingletonMonoBehaviour<StateDialogYesNo>.Instance.message.text = "本当にあきらめる？\n\n経過時間 : " + TimeUtil.GetProgressTime( (int)this.clearTime );
		}

		// The left panel moves right by 10 units per frame until its x reaches 320 minus half the
		// screen width, and is then pinned there. With a width of 1040 the target is -200, which
		// the panel reaches from -1000 in 80 frames.
		if( this.headerLeft.transform.localPosition.x < 320f - SingletonMonoBehaviour<GameController>.Instance.GetWidth() / 2f ){
			this.headerLeft.transform.localPosition = new Vector3( this.headerLeft.transform.localPosition.x + 10f, this.headerLeft.transform.localPosition.y, 0f );
		}
		else{
			this.headerLeft.transform.localPosition = new Vector3( ( 320f - SingletonMonoBehaviour<GameController>.Instance.GetWidth() / 2f ), this.headerLeft.transform.localPosition.y, 0f );
		}

		// Mirrors the left panel: the right panel moves left by 10 units per frame until it is no
		// further right than half the width minus 320, and is then held there.
		if( SingletonMonoBehaviour<GameController>.Instance.GetWidth() / 2f - 320f < this.headerRight.transform.localPosition.x ){
			this.headerRight.transform.localPosition = new Vector3( this.headerRight.transform.localPosition.x - 10f, this.headerRight.transform.localPosition.y, 0f );
		}
		else{
			this.headerRight.transform.localPosition = new Vector3( ( SingletonMonoBehaviour<GameController>.Instance.GetWidth() / 2f - 320f ), this.headerRight.transform.localPosition.y, 0f );
		}

		// The quest state is frozen while a fade runs, so no state step happens during a scene
		// change.
		if( SingletonMonoBehaviour<FadeManager>.Instance.isFading ){
			return;
		}

		// While the tutorial is active, this class does not step the quest state at all.
		if( !SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial() ){
			this.updateQuestState();
		}
	}

	/// <summary>
	/// Performs one step for the current sub-state on each frame. Steps that start a board message
	/// set Wait straight after queuing it, so the next state is set only by the message's delegate.
	/// MyTurn, MyTurnEnd, EnemyTurn, EnemyTurnEnd and Win can repeat over many frames while they
	/// wait on a condition.
	/// </summary>
	private void updateQuestState()
	{
		switch( this.questSubState )
		{
		case QuestSubState.BattleStart:
			// カメラ
			SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
			// テキストボックス
			SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue( "おでかけ : " + this.battleCount + " / " + this.battleCountMax, delegate()
			{
				this.questSubState = QuestSubState.MyTurnStart;
			} );
			// 効果音
			if( this.battleCount == 1 ){
				SingletonMonoBehaviour<SoundManager>.Instance.PlaySound( "quest" );
				SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect( "quest_voice_ready_start" );
			}
			// Parks the machine so that this case does not queue the message again on the next
			// frame.
			this.questSubState = QuestSubState.Wait;
			break;
		case QuestSubState.MyTurnStart:
			// カメラ
			SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
			// キーキュー
			SingletonMonoBehaviour<StateQuestAttack>.Instance.ResetQueue();
			// 数字
			SingletonMonoBehaviour<StateQuestNumber>.Instance.InitializeAnswer();
			// 必殺
			this.initializeSkillWeight();
			// ゲージ
			this.turnTime = 0;
			// A new turn starts with a full gauge and zero turn time. The board delegate then
			// moves the camera, deals new numbers with no delay, and enters MyTurn.
			this.userTimeGauge.fillAmount = 1.0f;
			// 位置を初期化
			this.gameObject.transform.localPosition = new Vector3( 0f, 0f, 0f );

			// テキストボックス
			SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue( "あなたのターン", delegate()
			{
				SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToDefaultPosition();
				StartCoroutine( SingletonMonoBehaviour<StateQuestNumber>.Instance.SetNewNumbers( 0f ) );
				this.questSubState = QuestSubState.MyTurn;
			} );
			this.questSubState = QuestSubState.Wait;
			break;
		case QuestSubState.MyTurn:
			// clearTime counts every MyTurn frame, including frames where a skill animation holds
			// the turn timer still.
			this.clearTime += Time.deltaTime;
			this.checkTime();
			// The refresh fade advances only here. A fade that begins near the end of a turn is
			// cut short by initializeRefresh in MyTurnEnd.
			this.checkRefresh();
			break;
		case QuestSubState.MyTurnEnd:
			// リフレッシュ
			this.initializeRefresh();
			// A dialog still open when the time runs out, such as the retire prompt, is destroyed.
			// On later frames of this case Dialog is null, so the block is skipped.
			if( this.Dialog != null ){
				Destroy( this.Dialog );
				this.isRetireDialog = false;
				this.Dialog = null;
			}
			// 攻撃途中なら待つ
			if( SingletonMonoBehaviour<StateQuestAttack>.Instance.IsAttackNow() ){
				// The turn ends only after any running attack finishes; until then this case
				// returns and runs again on each frame.
				return;
			}
			// This line is reached only once no attack is running, so the time-up voice plays a
			// single time.
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect( "quest_voice_time_up" );
			this.questSubState = QuestSubState.EnemyTurnStart;
			break;
		// Clears the player's numbers and announces the enemy turn. EnemyTurn begins only from the
		// board delegate.
		case QuestSubState.EnemyTurnStart:
			// カメラ
			SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
			// 数字
			SingletonMonoBehaviour<StateQuestNumber>.Instance.DeleteNumbers();
			// テキストボックス
			SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue( "あいてのターン", delegate()
			{
				this.questSubState = QuestSubState.EnemyTurn;
			} );
			this.questSubState = QuestSubState.Wait;
			break;
		// The only change made here is to Win, once the enemy is no longer alive. Otherwise the
		// state holds across frames.
		case QuestSubState.EnemyTurn:
			// 敵のHPがゼロなら勝利
			if( !SingletonMonoBehaviour<StateQuestEnemy>.Instance.IsAlive() ){
				this.questSubState = QuestSubState.Win;
			}
			break;
		case QuestSubState.EnemyTurnEnd:
			// If the player has lost, this case returns on every frame without changing state.
			// Otherwise the skill counts update and the next player turn begins.
			SingletonMonoBehaviour<StateQuestEnemy>.Instance.InitializeEnemySkillLabel();
			// ユーザー生きてたらリセット
			if( SingletonMonoBehaviour<StateQuestHP>.Instance.IsLose() ){
				return;
			}
			SingletonMonoBehaviour<StateQuestSkill>.Instance.UpdateSkillCount();
			this.questSubState = QuestSubState.MyTurnStart;
			break;
		// Waits for the finishing attack, then announces the win. The delegate compares the counts
		// before incrementing. With battleCountMax 3, winning battle 2 sets battleCount to 3,
		// starts the boss music and loads the next enemy. Winning battle 3 goes to BattleEnd
		// instead.
		case QuestSubState.Win:
			// 攻撃途中なら待つ
			if( SingletonMonoBehaviour<StateQuestAttack>.Instance.IsAttackNow() ){
				return;
			}
			// カメラ
			SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
			// テキストボックス
			SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue( "Win！", delegate()
			{
				// 次のバトルへ
				if( this.battleCountMax <= this.battleCount ){
					this.questSubState = QuestSubState.BattleEnd;
				}
				else{
					this.battleCount ++;
					if( this.battleCount == this.battleCountMax ){
						SingletonMonoBehaviour<SoundManager>.Instance.PlaySound( "quest_boss" );
					}
					SingletonMonoBehaviour<StateQuestEnemy>.Instance.SetEnemyStatus();
					this.questSubState = QuestSubState.BattleStart;
				}
			} );
			this.questSubState = QuestSubState.Wait;
			break;
		// Removes enemy skill effects, then loads the failure clip through the asset downloader.
		// Everything after that runs inside the clip callback, including the board message and the
		// continue offer.
		case QuestSubState.Lose:
			// 相手のスキル削除
			SingletonMonoBehaviour<StateQuestEnemy>.Instance.DestroySkillParticle();
			// カメラ
			SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToBoard();
			// 効果音
			SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetMusic( "failure", delegate( AudioClip audioClip )
			{
				// The clip may arrive after the game has left the quest state or this object is
				// gone. In that case the callback stops before it touches the audio source or the
				// board.
				if( SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || this.gameObject == null ){
					return;
				}
				this.audioSourceDamage.clip = audioClip;
				this.audioSourceDamage.Play();
				// テキストボックス
				SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue( "ま、まけた・・・", delegate()
				{
					// ダイアログ
					this.displayAdmobDialog();
				} );
			} );
			// Set straight away, before the clip has loaded, so the clip is requested only once.
			this.questSubState = QuestSubState.Wait;
			break;
		case QuestSubState.BattleEnd:
			// Closes any open dialog and stores the final score before the end message is queued.
			if( this.Dialog != null ){
				Destroy( this.Dialog );
				this.Dialog = null;
			}
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.StockScore = SingletonMonoBehaviour<StateQuestScore>.Instance.Score;
			// テキストボックス
			SingletonMonoBehaviour<StateQuestBoard>.Instance.SetQueue( "おでかけおわり！", delegate()
			{
				// The board delegate can start only one save. The four characters' models are
				// first stored as the before-result snapshots. The request is then chosen in
				// order: subspecies first, then a nonzero travel id, otherwise the normal quest
				// save.
				if( !this.connectFlag ){
					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject( true );
					this.connectFlag = true;
					SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1 = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1;
					SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2 = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2;
					SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3 = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3;
					SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4 = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4;
					if( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.IsSubspecies ){
						// 亜種の場合
						StartCoroutine( this.connectSubspecies() );
					}
					else if( SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0 ){
						// 旅の場合
						StartCoroutine( this.connectTravel() );
					}
					else{
						// 各クエストの場合
						StartCoroutine( this.connect() );
					}
				}
			} );
			// The end voice plays immediately after the message is queued.
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect( "quest_voice_end" );
			this.questSubState = QuestSubState.Wait;
			break;
		case QuestSubState.Wait:
			break;
		}
	}

	/// <summary>
	/// Resets HP and the turn budget. For example, character times of 30, 25, 40 and 25 give a
	/// userTime of 120. In a combo challenge, userTime is replaced by comboChallengeUsetTime
	/// whatever the characters hold.
	/// </summary>
	public void SetUserStatus()
	{
		// HPの決定
		SingletonMonoBehaviour<StateQuestHP>.Instance.InitializeHP();
		// 時間の決定
		this.userTime = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.time + SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.time + SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.time + SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.time;
		// ゲージの初期化
		this.userTimeGauge.fillAmount = 1.0f;

		// コンボチャレンジは時間を固定する
		if( SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0 ){
			this.userTime = this.comboChallengeUsetTime;
		}
	}

	/// <summary>
	/// Advances the turn timer and the gauge, except while a skill animation plays. maxTime uses
	/// integer division of userTime by the difficulty squared.
	/// </summary>
	private void checkTime()
	{
		// スキル発動中は減らない
		if( SingletonMonoBehaviour<StateQuestSkill>.Instance.IsPlayingSkillAnimation() ){
			return;
		}

		// Turn time runs at three units per real second.
		this.turnTime += Time.deltaTime * 3f;

		// Example: userTime 120 and difficulty 2 give maxTime 120 / 4 = 30, so the turn lasts 10
		// real seconds. At turnTime 15 the gauge fill is (30 - 15) / 30 = 0.5. A userTime of 121
		// still gives 30, because the remainder is dropped.
		int maxTime = this.userTime / ( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().difficulty * SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().difficulty );
		float weight = ( maxTime - this.turnTime ) / maxTime;
		if( 1.0f < weight ){
			weight = 1.0f;
		}
		this.userTimeGauge.fillAmount = weight;

		// The turn ends once turnTime is strictly greater than maxTime. turnTime is zeroed here
		// and again at the next MyTurnStart.
		if( maxTime < this.turnTime ){
			this.turnTime = 0;
			this.questSubState = QuestSubState.MyTurnEnd;
		}
	}

	/// <summary>
	/// Called from Start and at each MyTurnStart, so skill icons and attack weights are reset for
	/// every turn. All four heal weights also return to 1.0.
	/// </summary>
	private void initializeSkillWeight()
	{
		SingletonMonoBehaviour<StateQuestSkill>.Instance.InitializeSkillIcon();
		SingletonMonoBehaviour<StateQuestAttack>.Instance.InitializeAttackWeight();

		this.character1HealWeight = 1.0f;
		this.character2HealWeight = 1.0f;
		this.character3HealWeight = 1.0f;
		this.character4HealWeight = 1.0f;
	}

	/// <summary>
	/// Offers a continue by watching an ad only when no ad has been watched yet and one is loaded.
	/// In every other case, and after declining, skipping the ad or a failed playback, control
	/// passes to the crystal dialog or the give-up notice.
	/// </summary>
	private void displayAdmobDialog()
	{
		// 1日1回までは広告で会話を続ける
		if( !SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.IsWatchedAd && SingletonMonoBehaviour<AdmobManager>.Instance.IsLoaded() ){
			this.Dialog = Instantiate( Resources.Load( "UIDialogYesNo" ) ) as GameObject;
			SingletonMonoBehaviour<StateDialogYesNo>.Instance.message.text = "1日1回まで！\n動画を最後まで閲覧すると\nおでかけを続けられるよ！";
			SingletonMonoBehaviour<StateDialogYesNo>.Instance.yesCallback = delegate()
			{
				// 動画再生終了時の処理
				SingletonMonoBehaviour<AdmobManager>.Instance.FinishAction = delegate()
				{
					// Dialog is cleared first, then the onPress check stops a repeated finish
					// callback from sending a second continue request.
					this.Dialog = null;
					// 重複クリック対策
					if( this.onPress ){
						return;
					}
					this.onPress = true;
					StartCoroutine( this.connectToContinueAd() );
				};
				// 動画再生スキップ時の処理
				SingletonMonoBehaviour<AdmobManager>.Instance.SkipAction = delegate()
				{
					// ダイアログ
					this.displayLoseDialog();
				};
				// 動画再生失敗時の処理
				SingletonMonoBehaviour<AdmobManager>.Instance.FailedAction = delegate()
				{
					// ダイアログ
					this.displayLoseDialog();
				};
				// 動画再生
				SingletonMonoBehaviour<AdmobManager>.Instance.Show();
			};
			SingletonMonoBehaviour<StateDialogYesNo>.Instance.noCallback = delegate()
			{
				this.displayLoseDialog();
			};
		}
		else{
			this.displayLoseDialog();
		}
	}

	/// <summary>
	/// Chooses between a paid continue and a plain give-up notice, based on the combined paid and
	/// free crystal count. For example, crystal 3 and crystalFree 2 show 5 before and 4 after. With
	/// both at 0, only the notice appears, and its button ends the quest.
	/// </summary>
	private void displayLoseDialog()
	{
		// クリスタルが足りていれば使って続行できる
		if( 0 < ( this.userMapModel.crystal + this.userMapModel.crystalFree ) ){
			this.Dialog = Instantiate( Resources.Load( "UIDialogTransaction" ) ) as GameObject;
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.messageLabel.text = "クリスタルを１つ使って\nおでかけをつづける？";
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeCrystal.SetActive( true );
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforePoint.SetActive( false );
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeMarker.SetActive( false );
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeAmountLabel.text = ( this.userMapModel.crystal + this.userMapModel.crystalFree ).ToString();
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterCrystal.SetActive( true );
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterPoint.SetActive( false );
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterMarker.SetActive( false );
			// The after figure is computed here as the total minus one; this class changes no
			// crystal value itself.
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterAmountLabel.text = ( this.userMapModel.crystal + this.userMapModel.crystalFree - 1 ).ToString();

			SingletonMonoBehaviour<StateDialogTransaction>.Instance.yesCallback = delegate()
			{
				// The dialog reference is dropped before the onPress check. A second tap therefore
				// still clears it but cannot start a second continue request.
				this.Dialog = null;
				// 重複クリック対策
				if( this.onPress ){
					return;
				}
				this.onPress = true;
				StartCoroutine( this.connectToContinue() );
			};
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.noCallback = delegate()
			{
				this.failureQuest();
			};
		}
		// クリスタルが足りていなければダイアログを出して終了
		else{
			this.Dialog = Instantiate( Resources.Load( "UIDialog" ) ) as GameObject;
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クリスタルがあるとコンティニューできるよ！\nおみせで手に入れよう！";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
			{
				this.failureQuest();
			};
		}
	}

	/// <summary>
	/// Deals a new set of numbers during the player's turn, at the cost of the current combo and
	/// the attack queue. It is ignored outside MyTurn and while the previous refresh's two-second
	/// fade is still running. The new numbers are requested with an argument of 1, unlike the 0
	/// used at turn start.
	/// </summary>
	public void RefreshButtonEvent()
	{
		if( this.questSubState != QuestSubState.MyTurn ){
			return;
		}
		if( this.refreshFlag ){
			return;
		}
		this.refreshFlag = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect( "quest_reload" );
		SingletonMonoBehaviour<StateQuestCombo>.Instance.ResetCombo();
		SingletonMonoBehaviour<StateQuestAttack>.Instance.ResetQueue();
		StartCoroutine( SingletonMonoBehaviour<StateQuestNumber>.Instance.SetNewNumbers( 1f ) );
	}

	/// <summary>
	/// Ends any refresh: it zeroes the timer, allows refreshing again, and hides the sprite with
	/// alpha 0 so that the next fade starts from transparent.
	/// </summary>
	private void initializeRefresh()
	{
		this.refreshTime = 0f;
		this.refreshFlag = false;
		this.refreshSprite.color = new Color( this.refreshSprite.color.r, this.refreshSprite.color.g, this.refreshSprite.color.b, 0f );
		this.refreshSprite.gameObject.SetActive( false );
	}

	/// <summary>
	/// Fades the refresh sprite using the elapsed time as alpha. At 0.4 s alpha is 0.4; at 1.5 s it
	/// is 2 - 1.5 = 0.5. After 2 s the refresh is reset, which allows another one.
	/// </summary>
	private void checkRefresh()
	{
		if( this.refreshFlag ){
			this.refreshTime += Time.deltaTime;
			if( this.refreshTime <= 1f ){
				this.refreshSprite.gameObject.SetActive( true );
				this.refreshSprite.color = new Color( this.refreshSprite.color.r, this.refreshSprite.color.g, this.refreshSprite.color.b, this.refreshTime );
			}
			else if( 1f < this.refreshTime && this.refreshTime <= 2f ){
				this.refreshSprite.color = new Color( this.refreshSprite.color.r, this.refreshSprite.color.g, this.refreshSprite.color.b, 2f - this.refreshTime );
			}
			else{
				this.initializeRefresh();
			}
		}
	}

	/// <summary>
	/// Opens the retire prompt, but only during MyTurn. The turn keeps running behind the prompt,
	/// and MyTurnEnd destroys the prompt if the time runs out first.
	/// </summary>
	public void RetireButtonEvent()
	{
		if( this.questSubState != QuestSubState.MyTurn ){
			return;
		}
		this.Dialog = Instantiate( Resources.Load( "UIDialogRetire" ) ) as GameObject;
		this.isRetireDialog = true;
		SingletonMonoBehaviour<StateDialogYesNo>.Instance.message.text = "本当にあきらめる？\n\n経過時間 : " + TimeUtil.GetProgressTime( (int)this.clearTime );
		// Confirming stops the music, plays the retire sound, and replaces the prompt with a
		// notice whose button ends the quest.
		SingletonMonoBehaviour<StateDialogYesNo>.Instance.yesCallback = delegate()
		{
			this.isRetireDialog = false;
			SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect( "retire" );
			this.Dialog = Instantiate( Resources.Load( "UIDialog" ) ) as GameObject;
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "なかまを育ててまたチャレンジ！";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
			{
				this.failureQuest();
			};
		};
		// Declining clears the retire flag and the stored reference; nothing else about the turn
		// changes.
		SingletonMonoBehaviour<StateDialogYesNo>.Instance.noCallback = delegate()
		{
			this.isRetireDialog = false;
			this.Dialog = null;
		};
	}

	/// <summary>
	/// Leaves the quest after a loss or a retire without saving a result. The subspecies flag is
	/// cleared in both cases. A travel run also has its stored travel model replaced by a new one
	/// and returns to Home; any other quest returns to the Map.
	/// </summary>
	private void failureQuest()
	{
		SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.IsSubspecies = false;
		if( SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0 ){
			// 旅の場合
			SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel = new Garveto.MasterTravelListModel.MasterTravelModel();
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel( State.GameState.Home, 0.5f );
		}
		else{
			// 各クエストの場合
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel( State.GameState.Map, 0.5f );
		}
	}

	// クエスト結果（各科クエスト）
	public IEnumerator connect()
	{
		// 共通部分
		WWWForm wf = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm( "quest_save" );
		// Posts the normal quest result, passing every field value through EncryptRJ256 before
		// adding it. The ranking id is added only on a ranking map, and the three combo challenge
		// fields only when a combo challenge id is set.
		wf.AddField( "location_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId.ToString() ) );
		wf.AddField( "quest_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId.ToString() ) );
		wf.AddField( "score", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<StateQuestScore>.Instance.Score.ToString() ) );
		// clearTime is truncated to whole seconds, so 83.9 s is sent as 83.
		wf.AddField( "clear_time", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( ( (int)this.clearTime ).ToString() ) );
		wf.AddField( "combo", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<StateQuestCombo>.Instance.GetMaxCombo().ToString() ) );
		wf.AddField( "title_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<LocalData>.Instance.GetTitleId().ToString() ) );
		wf.AddField( "is_subspecies", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.IsSubspecies.ToString() ) );

		// ランキングマップの場合ランキングIDを送信
		if( SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.IsRankingMap ){
			wf.AddField( "ranking_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterRankingQuestListModel>.Instance.stockMasterRankingQuestModel.rankingId.ToString() ) );
		}

		// コンボチャレンジの場合のみ、コンボチャレンジIDを送信
		if( SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0 ){
			wf.AddField( "combo_challenge_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId.ToString() ) );
			// last_combo is the combo at the end of the run, unlike the maximum combo sent above.
			wf.AddField( "last_combo", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<StateQuestCombo>.Instance.GetCombo().ToString() ) );
			wf.AddField( "last_damage", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<StateQuestAttack>.Instance.GetLastDamage().ToString() ) );
		}

		WWW w = new WWW( "https://api.example/lm/end_point.php", wf );
		// The callbacks below are assigned after the reply arrives but before ParseResponse reads
		// it, so both are already in place when it runs.
		yield return w;
		SingletonMonoBehaviour<Model>.Instance.callback = delegate()
		{
			// Result flags are reset before parsing, so no value from an earlier quest carries
			// over when a key is missing.
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.FirstClear = false;
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.HiScore = 0;
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.RankUp = false;
			Dictionary<string,object> response1 = Json.Deserialize( w.text ) as Dictionary<string,object>;
			// カウント取得
			SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultListModel = new Dictionary<int, Garveto.UserCharacterListModel.UserCharacterModel>();
			// The quest-result character list is replaced with an empty dictionary first, so it
			// stays empty if the reply has no user_character_stock.
			if( response1.ContainsKey( "user_character_stock" ) ){
				SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetQuestResultList( (Dictionary<string, object>)response1["user_character_stock"] );
			}
			// Each flag inside quest_result is parsed from its string form. A JSON true becomes
			// the string True, which bool.Parse accepts; hi_score is parsed as a long.
			if( response1.ContainsKey( "quest_result" ) ){
				Dictionary<string,object> quest_result = (Dictionary<string,object>)response1["quest_result"];
				if( quest_result.ContainsKey( "first_clear" ) ){
					SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.FirstClear = bool.Parse( quest_result["first_clear"].ToString() );
				}
				else{
					SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.FirstClear = false;
				}
				if( quest_result.ContainsKey( "hi_score" ) ){
					SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.HiScore = long.Parse( quest_result["hi_score"].ToString() );
				}
				else{
					SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.HiScore = 0;
				}
				if( quest_result.ContainsKey( "rank_up" ) ){
					SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.RankUp = bool.Parse( quest_result["rank_up"].ToString() );
				}
				else{
					SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.RankUp = false;
				}
			}
			// 1日1ロケ初回達成
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.DayFirstClear = false;
			// Only the presence of day_first_clear counts; its value is not read.
			if( response1.ContainsKey( "day_first_clear" ) ){
				SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.DayFirstClear = true;
			}
			// ランキングクエスト結果取得
			if( response1.ContainsKey( "user_ranking_quest_stock" ) ){
				// Ranking points are written only for the keys present, so a missing point keeps
				// its earlier value. A missing reward list instead clears the stored rewards.
				Dictionary<string,object> user_ranking_quest_stock = (Dictionary<string,object>)response1["user_ranking_quest_stock"];
				if( user_ranking_quest_stock.ContainsKey( "base_ranking_point" ) ){
					SingletonMonoBehaviour<Garveto.UserRankingListModel>.Instance.BaseRankingPoint = int.Parse( user_ranking_quest_stock["base_ranking_point"].ToString() );
				}
				if( user_ranking_quest_stock.ContainsKey( "location_bonus_point" ) ){
					SingletonMonoBehaviour<Garveto.UserRankingListModel>.Instance.LocationBonusPoint = int.Parse( user_ranking_quest_stock["location_bonus_point"].ToString() );
				}
				if( user_ranking_quest_stock.ContainsKey( "character_bonus_point" ) ){
					SingletonMonoBehaviour<Garveto.UserRankingListModel>.Instance.CharacterBonusPoint = int.Parse( user_ranking_quest_stock["character_bonus_point"].ToString() );
				}
				if( user_ranking_quest_stock.ContainsKey( "total_ranking_point" ) ){
					SingletonMonoBehaviour<Garveto.UserRankingListModel>.Instance.TotalRankingPoint = int.Parse( user_ranking_quest_stock["total_ranking_point"].ToString() );
				}
				if( user_ranking_quest_stock.ContainsKey( "ranking_reward_point" ) ){
					Dictionary<string,object> ranking_reward_point = (Dictionary<string,object>)user_ranking_quest_stock["ranking_reward_point"];
					SingletonMonoBehaviour<Garveto.UserRankingListModel>.Instance.PointRewards = ranking_reward_point;
				}
				else{
					if( SingletonMonoBehaviour<Garveto.UserRankingListModel>.Instance.PointRewards != null && 0 < SingletonMonoBehaviour<Garveto.UserRankingListModel>.Instance.PointRewards.Count ){
						SingletonMonoBehaviour<Garveto.UserRankingListModel>.Instance.PointRewards.Clear();
					}
				}
			}
			// コンボチャレンジ報酬初期化
			if( SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.Rewards != null && 0 < SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.Rewards.Count ){
				SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.Rewards.Clear();
			}
			// コンボチャレンジのスコア取得
			if( response1.ContainsKey( "user_combo_challenge_stock" ) ){
				// Latitude and longitude are parsed as floats, distance and best record as longs,
				// and the location names are stored as strings.
				Dictionary<string,object> user_combo = (Dictionary<string,object>)response1["user_combo_challenge_stock"];
				if( user_combo.ContainsKey( "combo" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.userComboChallengeStockModel.combo = int.Parse( user_combo["combo"].ToString() );
				}
				if( user_combo.ContainsKey( "last_damage" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.LastDamage = int.Parse( user_combo["last_damage"].ToString() );
				}
				if( user_combo.ContainsKey( "distance" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.userComboChallengeStockModel.distance = long.Parse( user_combo["distance"].ToString() );
				}
				if( user_combo.ContainsKey( "best_record" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.BestRecord = long.Parse( user_combo["best_record"].ToString() );
				}
				if( user_combo.ContainsKey( "start_location" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.userComboChallengeStockModel.startLocation = user_combo["start_location"].ToString();
				}
				if( user_combo.ContainsKey( "start_latitude" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.userComboChallengeStockModel.startLatitude = float.Parse( user_combo["start_latitude"].ToString() );
				}
				if( user_combo.ContainsKey( "start_longitude" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.userComboChallengeStockModel.startLongitude = float.Parse( user_combo["start_longitude"].ToString() );
				}
				if( user_combo.ContainsKey( "finish_location" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.userComboChallengeStockModel.finishLocation = user_combo["finish_location"].ToString();
				}
				if( user_combo.ContainsKey( "finish_latitude" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.userComboChallengeStockModel.finishLatitude = float.Parse( user_combo["finish_latitude"].ToString() );
				}
				if( user_combo.ContainsKey( "finish_longitude" ) ){
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.userComboChallengeStockModel.finishLongitude = float.Parse( user_combo["finish_longitude"].ToString() );
				}
				if( user_combo.ContainsKey( "combo_challenge_reward" ) ){
					Dictionary<string,object> combo_challenge_reward = (Dictionary<string,object>)user_combo["combo_challenge_reward"];
					SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.Rewards = combo_challenge_reward;
				}
			}
			// ローディングオフ
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject( false );
			// 音楽停止
			SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
			// 画面遷移
			if( SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial() ){
				// In the tutorial, any guide object is destroyed and the progress dialog plays,
				// and its static callback loads the result scene. Outside the tutorial, the scene
				// is chosen in this order: combo challenge result, subspecies result, then the
				// normal quest result.
				if( SingletonMonoBehaviour<StateGuide>.Instance != null ){
					Destroy( SingletonMonoBehaviour<StateGuide>.Instance.gameObject );
				}
				// チュートリアル画面
				Instantiate( Resources.Load( "UIDialogTutorialProgress" ) );
				SingletonMonoBehaviour<StateDialogTutorialProgress>.Instance.Play3rdComplete();
				StateDialogTutorialProgress.callback = delegate() {
					SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel( State.GameState.QuestResult, 0.5f );
				};
			}
			else if( SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0 ){
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel( State.GameState.ComboChallengeResult, 0.5f );
			}
			else if( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.IsSubspecies ){
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(
					State.GameState.QuestResultSubspecies,
					0.5f
				);
			}
			else{
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(
					State.GameState.QuestResult,
					0.5f
				);
			}
		};
		// レスポンスエラーコード時の処理
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
		{
			// A resend runs this coroutine again from the start. That rebuilds the form from the
			// current state and assigns both callbacks again.
			StartCoroutine( this.connect() );
		};
		// レスポンス処理
		SingletonMonoBehaviour<Model>.Instance.ParseResponse( w.text );
	}

	public IEnumerator connectSubspecies()
	{
		// 共通部分
		WWWForm wf = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm( "quest_subspecies_save" );
		// Posts only the location id and quest id for a subspecies quest. On success it refreshes
		// the character result list and clears IsSubspecies before loading the subspecies result
		// scene, so the flag does not carry into the next quest.
		wf.AddField( "location_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId.ToString() ) );
		wf.AddField( "quest_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId.ToString() ) );

		WWW w = new WWW( "https://api.example/lm/end_point.php", wf );
		yield return w;
		SingletonMonoBehaviour<Model>.Instance.callback = delegate()
		{
			Dictionary<string,object> response1 = Json.Deserialize( w.text ) as Dictionary<string,object>;
			// カウント取得
			SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultListModel = new Dictionary<int, Garveto.UserCharacterListModel.UserCharacterModel>();
			if( response1.ContainsKey( "user_character_stock" ) ){
				SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetQuestResultList( (Dictionary<string, object>)response1["user_character_stock"] );
			}
			// ローディングオフ
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject( false );
			// 音楽停止
			SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
			// 亜種フラグを落とす
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.IsSubspecies = false;
			// 画面遷移
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(
				State.GameState.QuestResultSubspecies,
				0.5f
			);
		};
		// レスポンスエラーコード時の処理
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
		{
			StartCoroutine( this.connectSubspecies() );
		};
		// レスポンス処理
		SingletonMonoBehaviour<Model>.Instance.ParseResponse( w.text );
	}

	public IEnumerator connectTravel()
	{
		// 共通部分
		WWWForm wf = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm( "quest_travel_save" );
		// Posts the travel result with the travel id and the whole-second clear time. That same
		// clear time is stored locally before the request is sent.
		wf.AddField( "travel_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId.ToString() ) );
		wf.AddField( "location_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId.ToString() ) );
		wf.AddField( "quest_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId.ToString() ) );
		wf.AddField( "clear_time", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( ( (int)this.clearTime ).ToString() ) );

		// クリアタイムをストック
		SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.ClearTime = (int)this.clearTime;

		WWW w = new WWW( "https://api.example/lm/end_point.php", wf );
		yield return w;
		SingletonMonoBehaviour<Model>.Instance.callback = delegate()
		{
			Dictionary<string,object> response1 = Json.Deserialize( w.text ) as Dictionary<string,object>;
			// カウント取得
			SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.userCharacterQuestResultListModel = new Dictionary<int, Garveto.UserCharacterListModel.UserCharacterModel>();
			if( response1.ContainsKey( "user_character_stock" ) ){
				SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetQuestResultList( (Dictionary<string, object>)response1["user_character_stock"] );
			}
			// 1日1ロケ初回達成
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.DayFirstClear = false;
			// As in connect, day_first_clear, first_travel_clear and record_update count by
			// presence alone. rank_up is read here from the top level of the reply and parsed as a
			// bool.
			if( response1.ContainsKey( "day_first_clear" ) ){
				SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.DayFirstClear = true;
			}
			// 1旅初回達成
			SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.TravelFirstClear = false;
			if( response1.ContainsKey( "first_travel_clear" ) ){
				SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.TravelFirstClear = true;
			}
			// 記録更新
			SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.RecordUpdate = false;
			if( response1.ContainsKey( "record_update" ) ){
				SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.RecordUpdate = true;
			}
			// クエストランクアップ
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.RankUp = false;
			if( response1.ContainsKey( "rank_up" ) ){
				SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.RankUp = bool.Parse( response1["rank_up"].ToString() );
			}
			// ローディングオフ
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject( false );
			// 音楽停止
			SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
			// 画面遷移
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(
				State.GameState.QuestResult,
				0.5f
			);
		};
		// レスポンスエラーコード時の処理
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
		{
			// A resend restarts the travel save, which also stores the clear time again.
			StartCoroutine( this.connectTravel() );
		};
		// レスポンス処理
		SingletonMonoBehaviour<Model>.Instance.ParseResponse( w.text );
	}

	/// <summary>
	/// Sends the crystal continue. On success userMapModel is fetched again, HP is reset, onPress
	/// is released, and the player's turn restarts at MyTurnStart. onPress stays set through any
	/// resend, so further taps remain blocked until success.
	/// </summary>
	private IEnumerator connectToContinue()
	{
		// 共通部分
		WWWForm wf = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm( "quest_continue_save" );
		wf.AddField( "location_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId.ToString() ) );
		wf.AddField( "quest_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId.ToString() ) );

		WWW w = new WWW( "https://api.example/lm/end_point.php", wf );
		yield return w;
		SingletonMonoBehaviour<Model>.Instance.callback = delegate()
		{
			this.userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get( false );
			SingletonMonoBehaviour<StateQuestHP>.Instance.InitializeHP();
			this.onPress = false;
			this.questSubState = QuestSubState.MyTurnStart;
		};
		// レスポンスエラーコード時の処理
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
		{
			StartCoroutine( this.connectToContinue() );
		};
		// レスポンス処理
		SingletonMonoBehaviour<Model>.Instance.ParseResponse( w.text );
	}

	/// <summary>
	/// Follows the same path as the crystal continue, and also sets IsWatchedAd. While that flag
	/// stays set, displayAdmobDialog will not offer another ad.
	/// </summary>
	private IEnumerator connectToContinueAd()
	{
		// 共通部分
		WWWForm wf = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm( "quest_ad_save" );
		wf.AddField( "location_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId.ToString() ) );
		wf.AddField( "quest_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId.ToString() ) );

		WWW w = new WWW( "https://api.example/lm/end_point.php", wf );
		yield return w;
		SingletonMonoBehaviour<Model>.Instance.callback = delegate()
		{
			SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.IsWatchedAd = true;
			this.userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get( false );
			SingletonMonoBehaviour<StateQuestHP>.Instance.InitializeHP();
			this.onPress = false;
			this.questSubState = QuestSubState.MyTurnStart;
		};
		// レスポンスエラーコード時の処理
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
		{
			StartCoroutine( this.connectToContinueAd() );
		};
		// レスポンス処理
		SingletonMonoBehaviour<Model>.Instance.ParseResponse( w.text );
	}

	/// <summary>
	/// Pausing does nothing. Resuming outside the tutorial triggers a refresh, which takes effect
	/// only in MyTurn with no refresh fade running, and which costs the current combo.
	/// </summary>
	void OnApplicationPause( bool pause )
	{
		if( SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial() ){
			return;
		}
		if( pause ){
			// ポーズ
		}
		else{
			// リフレッシュする
			this.RefreshButtonEvent();
		}
	}

	/// <summary>
	/// Turns the background sprite and dust particles back on, undoing Start, and unloads assets no
	/// longer in use.
	/// </summary>
	void OnDestroy()
	{
		SingletonMonoBehaviour<GameController>.Instance.SetBackgroundSprite( true );
		SingletonMonoBehaviour<GameController>.Instance.IsDustParticle( true );
		// 不要なアセット削除
		Resources.UnloadUnusedAssets();
	}
}
