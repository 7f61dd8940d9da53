/*
 * Shows the player's character box as a grid with one slot per unit of capacity, then returns to
 * whichever scene MasterCharacterListModel holds as its back state. Start reads shared singletons
 * (map model, saved sort, back state and select type), clears selection lists, fills the sort and
 * capacity labels, hides the OK button for single-pick flows and then builds the grid. OK and back
 * both load the back state and then reset it to Title, so that state must be set before this scene
 * opens.
 */
using UnityEngine;
using System.Collections.Generic;
using Garveto;

public class StateCharacterList : SingletonMonoBehaviour<StateCharacterList> {
	[SerializeField]
	public GameObject listParent;											//パネルを生成する親
	[SerializeField]
	public GameObject characterPrefab;										//プレファブ
	[SerializeField]
	UILabel sortLabel;
	[SerializeField]
	UILabel capacityLabel;
	[SerializeField]
	GameObject OKButton;													//フッターにあるOKボタンのボタンパネル
	public int sortType;
	UserMapModel.MapModel userMapModel;
	Dictionary<int, string> sortLabelDictionary = new Dictionary<int, string>();
	/// <summary>
	/// Numbering starts at 1, so the values run from 1 to 16. Each ascending entry is odd and its
	/// descending pair is the next even number.
	/// </summary>
	public enum SortType{
		GET_ASC = 1,
		GET_DESC,
		TYPE_ASC,
		TYPE_DESC,
		RARE_ASC,
		RARE_DESC,
		COST_ASC,
		COST_DESC,
		LEVEL_ASC,
		LEVEL_DESC,
		HP_ASC,
		HP_DESC,
		ATTACK_ASC,
		ATTACK_DESC,
		SKILL_ASC,
		SKILL_DESC
	}
	/// <summary>
	/// 最初の0フレーム目の時によばれる
	/// </summary>
	public void Awake() {
		if(this != Instance){
			return;
		}
	}

	void Start () {
		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(false);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(false);

		userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.Get(false);

		sortType = SingletonMonoBehaviour<LocalData>.Instance.GetCharacterSort();

		// Enhance material picks are cleared only for the multi-select enhance flow, while the
		// sell list is cleared on every entry.
		if(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEnhance && 
		   SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.MULTI){				//強化かつマルチセレクト
			SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteAllEnhanceMaterialList();
		}
		SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteAllSellList();

		sortLabelDictionary.Add((int) SortType.GET_ASC, "ゲット +");
		sortLabelDictionary.Add((int) SortType.GET_DESC, "ゲット -");
		sortLabelDictionary.Add((int) SortType.TYPE_ASC, "タイプ +");
		sortLabelDictionary.Add((int) SortType.TYPE_DESC, "タイプ -");
		sortLabelDictionary.Add((int) SortType.RARE_ASC, "レア +");
		sortLabelDictionary.Add((int) SortType.RARE_DESC, "レア -");
		sortLabelDictionary.Add((int) SortType.COST_ASC, "コスト +");
		sortLabelDictionary.Add((int) SortType.COST_DESC, "コスト -");
		sortLabelDictionary.Add((int) SortType.LEVEL_ASC, "Lv. +");
		sortLabelDictionary.Add((int) SortType.LEVEL_DESC, "Lv. -");
		sortLabelDictionary.Add((int) SortType.HP_ASC, "HP +");
		sortLabelDictionary.Add((int) SortType.HP_DESC, "HP -");
		sortLabelDictionary.Add((int) SortType.ATTACK_ASC, "攻撃 +");
		sortLabelDictionary.Add((int) SortType.ATTACK_DESC, "攻撃 -");
		sortLabelDictionary.Add((int) SortType.SKILL_ASC, "スキル +");
		sortLabelDictionary.Add((int) SortType.SKILL_DESC, "スキル -");
		int enableCount = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetAll().Count;
		// At or under capacity the whole text uses one color tag, and over capacity only the count
		// gets a second tag. Example: 52 owned with capacity 50 renders 52 in the second color and
		// / 50 in the first.
		if ( enableCount <= userMapModel.characterCapacity) {
			capacityLabel.text = "[2E2210]" + enableCount + " / " + userMapModel.characterCapacity + "[-]";
		} else {
			capacityLabel.text = "[CD5962]" + enableCount + "[-]" + "[2E2210]" + " / " + userMapModel.characterCapacity + "[-]";
		}

		// Reads the sort again from LocalData rather than from the sortType field. A stored value
		// outside 1 to 16 has no key, so the dictionary lookup throws.
		sortLabel.text = sortLabelDictionary[SingletonMonoBehaviour<LocalData>.Instance.GetCharacterSort()];

		// The OK button is hidden for the deck flow and for single-select enhance and evolve. It
		// stays visible for multi-select enhance, sell and any other back state.
		if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterDeck) {
			OKButton.SetActive(false);
		} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEnhance && 
			      SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.SINGLE) {
			OKButton.SetActive(false);
		} else if(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEvolve && 
		          SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.SINGLE) {
			OKButton.SetActive(false);
		}

		setCharacters();
	}
	
	void Update () {

	}
	/// <summary>
	/// Builds one slot per unit of capacity, not per owned character, using the list sorted by
	/// UserCharacterListModel. Slots past the owned count get no models, and owned characters past
	/// the capacity get no slot.
	/// </summary>
	void setCharacters()
	{
		Dictionary<int, MasterCharacterListModel.MasterCharacterModel> masterCharacterListModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.GetAll();
		List<KeyValuePair<int, Garveto.UserCharacterListModel.UserCharacterModel>> userCharacterListModel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSortUserCharacterListModel();
		for(int i = 0; i < userMapModel.characterCapacity; i++)
		{
			GameObject item = Instantiate(characterPrefab) as GameObject;
			item.transform.parent = listParent.transform;
			// Five columns 105 apart are centred on zero, and rows 105 apart go down from 400.
			// Example: i = 7 gives column 2 at x = 0 and row 1 at y = 295.
			float x = (i % 5 - 2) * 105f;
			float y = 400f - (i / 5) * 105f;

			item.transform.localPosition = new Vector3(x, y, 0);
			if(i < userCharacterListModel.Count)
			{
				CharacterListItem characterListItem = item.GetComponent<CharacterListItem>();
				characterListItem.userCharacterModel = userCharacterListModel[i].Value;
				// The master lookup by characterId throws if the master data lacks that id.
				characterListItem.masterCharacterModel = masterCharacterListModel[userCharacterListModel[i].Value.characterId];
			}
		}
		// The template is hidden only after every clone has been made from it.
		characterPrefab.SetActive(false);
	}

	/// <summary>
	/// Clears only the asset download queue, not the music queue. It then hides the grid and opens
	/// the sort dialog unless one already exists.
	/// </summary>
	public void SortButtonEvent() {
		if (0 < SingletonMonoBehaviour<AssetDownload>.Instance.queue.Count) {
			SingletonMonoBehaviour<AssetDownload>.Instance.queue.Clear();
		}
		listParent.SetActive(false);
		
		if (SingletonMonoBehaviour<StateDialogCharacterSort>.Instance == null) {
			Instantiate(Resources.Load("UIDialogCharacterSort"));
		}
	}

	public void OKButtonEvent() {
		// With downloads pending, the queue is cleared and no decide sound plays; either way ok
		// runs.
		if (0 < SingletonMonoBehaviour<AssetDownload>.Instance.queue.Count || 0 < SingletonMonoBehaviour<AssetDownload>.Instance.musicQueue.Count) {
			SingletonMonoBehaviour<AssetDownload>.Instance.queue.Clear();
			ok();
		} else {
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
			ok();
		}
	}

	/// <summary>
	/// LoadLevel reads the back state before it is reset to Title, so the assignment must stay
	/// after that call.
	/// </summary>
	void ok() {
		listParent.SetActive(false);
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState, 0.5f);
		SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState = State.GameState.Title;
		SingletonMonoBehaviour<MasterCharacterListModel>.Instance.ReleaseAllOnMemory();
	}

	public void BackButtonEvent() {
		if (0 < SingletonMonoBehaviour<AssetDownload>.Instance.queue.Count || 0 < SingletonMonoBehaviour<AssetDownload>.Instance.musicQueue.Count) {
			SingletonMonoBehaviour<AssetDownload>.Instance.queue.Clear();
			back();
		} else {
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("cancel");			
			back();
		}
	}

	/// <summary>
	/// Undoes the picks for the flow being left (the deck reset flag, the multi-select enhance
	/// materials or the sell list), then leaves the same way as ok.
	/// </summary>
	void back() {
		if(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterDeck) {
			SingletonMonoBehaviour<UserDeckListModel>.Instance.resetFlag = false;
		}
		if(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEnhance &&
				SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.MULTI){
			SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteAllEnhanceMaterialList();
		}
		if(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterSell) {
			SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteAllSellList();
		}
		listParent.SetActive(false);
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState, 0.5f);
		SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState = State.GameState.Title;
		SingletonMonoBehaviour<MasterCharacterListModel>.Instance.ReleaseAllOnMemory();
	}
	/// <summary>
	/// Unloads assets no longer referenced once the scene's objects are gone.
	/// </summary>
	void OnDestroy() {
		Resources.UnloadUnusedAssets();
	}
}
