/*
 * Shows one character on the map and turns a tap on it into the quest confirmation flow. Start
 * either fills characterSprite from a downloaded atlas or, for a subspecies, spawns the subspecies
 * prefab as a child. It then starts the idle and shadow animations after a random delay.
 * OnMapCharacterPressEvent checks the flags held by the StateMap and State singletons, sets two of
 * them as a lock, and then either shows an out-of-range dialog or runs setQuestConfirm.
 * setQuestConfirm stores the chosen location and quest in the master model singletons before it
 * creates the confirmation UI.
 */
using UnityEngine;
using System.Collections;
using Garveto;

public class MapCharacter : MonoBehaviour {

	[SerializeField]
	private Animation	animations		= null;
	[SerializeField]
	private Animation	shadowAnimations	= null;
	[SerializeField]
	public UISprite	characterSprite	= null;

	/// <summary>
	/// Looked up in MasterLocationListModel on a tap; the location's questId picks the quest that
	/// is stored.
	/// </summary>
	public	int					locationId		= 0;
	public int					characterId		= 0;
	/// <summary>
	/// When false, a tap shows a dialog instead of the quest confirmation, and a subspecies sprite
	/// is darkened.
	/// </summary>
	public bool					IsInRange		= true;
	public bool 				IsSubspecies 	= false;
		
	// Use this for initialization
	void Start () {
		// The sprite stays blank until the atlas callback below sets both the atlas and the name;
		// characterId 17, for example, gives "17_big".
		characterSprite.spriteName	= string.Empty;

        if (!this.IsSubspecies) {
	
		    AssetDownload.Instance.SetCharacterBig (
			    characterId, 
			    (UIAtlas atlas) => {
				    characterSprite.atlas		= atlas;
				    characterSprite.spriteName	= characterId + "_big";
			    }
		    );
        } else {
            GameObject go = Resources.Load ("Character/SubspeciesCharacter") as GameObject;
            GameObject created = Instantiate (go) as GameObject;
            SubspeciesCharacter subspeciesCharacter = created.GetComponent<SubspeciesCharacter>();
            subspeciesCharacter.characterId = this.characterId;
            // SetParent keeps the world position by default, so the local scale and position are
            // overwritten right after it.
            created.transform.SetParent(this.gameObject.transform);
            created.transform.localScale = new Vector3(0.3f,0.3f,0.3f);
            created.transform.localPosition = new Vector3(0f,0f,0f);

            // The depths put the particles at 10, below the sphere at 11, which is below the
            // character sprite at 12.
            subspeciesCharacter.characterSprite.depth = 12;
            subspeciesCharacter.particlesLayer.depth = 10;
            subspeciesCharacter.sphereLayer.depth = 11;

            if (!IsInRange) {
                subspeciesCharacter.characterSprite.color = new Color (0.2f, 0.2f, 0.2f, 0.8f);
            }
        }

		// A random start between 0 and 2 seconds keeps several map characters from animating in
		// step.
		StartCoroutine(playAnimation(Random.Range(0f, 2f)));
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	IEnumerator playAnimation(float time) {
		yield return new WaitForSeconds(time);
		animations.PlayQueued("MonsterIdle", QueueMode.PlayNow);  
		shadowAnimations.PlayQueued("QuestCharacterShadow", QueueMode.PlayNow);  
	}
    
    /// <summary>
    /// Each guard returns before any state changes, so a rejected tap leaves the flags as they
    /// were.
    /// </summary>
    public void OnMapCharacterPressEvent(){
        if (!StateMap.Instance.IsFinishGetLocation) {
            return;
        }

        if (!StateMap.Instance.isTappable) {
            return;
        }

        if (State.Instance.OnPressHeaderAndFooter) {
            return;
        }

        // Both flags stay set as a lock. In this class only the two dialog callbacks clear them;
        // the quest confirmation paths leave them set.
        StateMap.Instance.isTappable = false;
        State.Instance.OnPressHeaderAndFooter = true;

        if (!this.IsInRange) {
            Instantiate(Resources.Load("UIDialog"));
            StateDialog.Instance.message.text = "この場所に近づくと\nおでかけに行けるよ！";
            StateDialog.Instance.callback = delegate() {
                StateMap.Instance.isTappable = true;
                State.Instance.OnPressHeaderAndFooter = false;
            };

            return;
        }

        StartCoroutine(this.setQuestConfirm());
    }

    private	IEnumerator setQuestConfirm() {
        // チュートリアル終了
        if (UserMapModel.Instance.Get(false).tutorialProgress == 2) {
            // Destroy takes effect at the end of the frame, so one frame is yielded before the
            // sprite depth is changed.
            if (StateGuide.Instance != null) {
                Destroy (StateGuide.Instance.gameObject);
                yield return null;
            }

            this.characterSprite.depth = 10;
        }

        yield return new WaitForSeconds(0.1f);
        
        MasterLocationListModel.MasterLocationModel masterLocationModel = MasterLocationListModel.Instance.Get(locationId);
        MasterLocationListModel.Instance.SetStock(masterLocationModel.locationId);

        // On a ranking map, the ranking quest that matches the current ranking and the location
        // quest's difficulty replaces the location quest. A rankingId of 0 means there is no
        // match, and the location quest is stored instead.
        if (MasterRankingListModel.Instance.IsRankingMap) {
            MasterQuestListModel.MasterQuestModel defaultMasterQuestModel = MasterQuestListModel.Instance.Get(masterLocationModel.questId);
            MasterRankingQuestListModel.MasterRankingQuestModel masterRankingQuestModel = MasterRankingQuestListModel.Instance.Get(MasterRankingListModel.Instance.stockMasterRankingModel.rankingId,defaultMasterQuestModel.difficulty);
        
            if(masterRankingQuestModel.rankingId != 0){
                MasterRankingQuestListModel.Instance.stockMasterRankingQuestModel = masterRankingQuestModel;
                MasterQuestListModel.Instance.SetStock(MasterRankingQuestListModel.Instance.stockMasterRankingQuestModel.questId);
            } else {
                MasterQuestListModel.Instance.SetStock(masterLocationModel.questId);
            }
        } else {
            MasterQuestListModel.Instance.SetStock(masterLocationModel.questId);
        }

        // Set before either confirmation UI is created.
        MasterQuestListModel.Instance.IsSubspecies = this.IsSubspecies;

        if (!this.IsSubspecies) {
            GameObject go = Resources.Load("UIQuestConfirm") as GameObject;
            GameObject questConfirmObject = Instantiate(go) as GameObject;
            StateQuestConfirm questConfirm = questConfirmObject.GetComponent<StateQuestConfirm>();
            // Only the normal confirmation gets the character id directly.
            questConfirm.characterId = this.characterId;
        } else {
            // An expired subspecies shows a dialog instead of UIQuestConfirmSubspecies; the
            // dialog's callback releases the tap lock.
            if(StateMap.Instance.subspeciesStartTime + StateMap.Instance.subspeciesAppearTime < TimeUtil.GetUnixTimeNow()){
                Instantiate(Resources.Load("UIDialog"));
                StateDialog.Instance.message.text = "キャラがいなくなってしまったよ\nマップを読み込み直してね！";
                StateDialog.Instance.callback = delegate() {
                    StateMap.Instance.isTappable = true;
                    State.Instance.OnPressHeaderAndFooter = false;
                };
                yield break;
            }

            Instantiate (Resources.Load ("UIQuestConfirmSubspecies"));
        }
    }
}
