/*
 * One quest entry in a travel list. OnEnable shows the quest's name for the assigned questId.
 * PressEvent hides the home web view, stores the location and quest, and opens the quest
 * confirmation with the boss character id. It also stores this entry's travel model for later
 * screens.
 */
using UnityEngine;
using Garveto;

public class TravelChild : MonoBehaviour
{

	[SerializeField]
	private UILabel questLabel;

	public MasterTravelListModel.MasterTravelModel masterTravelModel;
	public int questId;

	private void OnEnable()
	{
		questLabel.text = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(questId).name;
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void PressEvent()
	{
		// webviewを非表示にする処理
		SingletonMonoBehaviour<StateHomeBar>.Instance.webViewObject.SetVisibility(false);

		MasterLocationListModel.MasterLocationModel masterLocationModel;
		// The location is always looked up with id 0, whatever quest this entry holds.
		masterLocationModel = SingletonMonoBehaviour<MasterLocationListModel>.Instance.Get(0);

		SingletonMonoBehaviour<MasterLocationListModel>.Instance.SetStock(masterLocationModel.locationId);
		SingletonMonoBehaviour<MasterQuestListModel>.Instance.SetStock(questId);

		// state onUIQuestConfirmに遷移。
		GameObject go = Instantiate(Resources.Load("UIQuestConfirm")) as GameObject;
		// 遷移先に、クエストのボスキャラクターを格納。
		StateQuestConfirm obj = go.GetComponent<StateQuestConfirm>();
		// The boss id is set on the new confirmation object right after it is instantiated.
		obj.characterId = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetBossCharacterId(SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(questId));
		SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel = masterTravelModel;
	}
}
