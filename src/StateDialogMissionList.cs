using System.Collections.Generic;
using UnityEngine;

public class StateDialogMissionList : SingletonMonoBehaviour<StateDialogMissionList>
{
	[SerializeField]
	public Animation animations;
	[SerializeField]
	public UILabel leftTabLabel;
	[SerializeField]
	public UILabel centerTabLabel;
	[SerializeField]
	public UILabel rightTabLabel;
	[SerializeField]
	public GameObject leftTabLine;
	[SerializeField]
	public GameObject centerTabLine;
	[SerializeField]
	public GameObject rightTabLine;
	[SerializeField]
	GameObject missionList;
	[SerializeField]
	GameObject missionPrefab;
	[SerializeField]
	public UILabel messageLabel;

	// instance value
	List<GameObject> missionObjects;

	// using
	private bool isPress = false;

	// callback
	public Callback callback;
	public delegate void Callback ();

	public void Awake ()
	{
		if (this != SingletonMonoBehaviour<StateDialogMissionList>.Instance) {
			Destroy (this.gameObject);
			return;
		}
	}

	void Start ()
	{
#if UNITY_EDITOR
		Debug.Log ("name : StateDialogMissionList");
#endif

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("popup_start");
		this.missionObjects = new List<GameObject> ();
		this.LeftTabEvent ();
	}

	void Update ()
	{
	}

	public void LeftTabEvent ()
	{
		foreach (GameObject obj in this.missionObjects) {
			Destroy (obj);
		}
		this.missionObjects.Clear ();

		this.leftTabLine.SetActive (false);
		this.centerTabLine.SetActive (true);
		this.rightTabLine.SetActive (true);
		this.missionPrefab.SetActive (true);
		this.messageLabel.text = string.Empty;

		int count = 0;
		Garveto.UserMissionListModel.UserMissionModel userMissionModel = SingletonMonoBehaviour<Garveto.UserMissionListModel>.Instance.Get (1);
		foreach (Garveto.MasterMissionListModel.MasterMissionModel masterMissionModel in SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.GetSortMasterMissionListModel()) {
			if (masterMissionModel.missionType == 1) {
				GameObject obj = Instantiate (this.missionPrefab) as GameObject;
				obj.transform.SetParent (this.missionList.transform);
				float posY = 300.0f - count * 110.0f;
				obj.transform.localPosition = new Vector3 (0.0f, posY, 0.0f);
				obj.transform.localScale = Vector3.one;
				MissionListItem missionListItem = obj.GetComponent<MissionListItem> ();
				missionListItem.masterMissionModel = masterMissionModel;
				missionListItem.userMissionModel = userMissionModel;
				this.missionObjects.Add (obj);

				count++;
			}
		}

		this.missionPrefab.SetActive (false);
	}

	public void CenterTabEvent ()
	{
		foreach (GameObject obj in this.missionObjects) {
			Destroy (obj);
		}
		this.missionObjects.Clear ();

		this.leftTabLine.SetActive (true);
		this.centerTabLine.SetActive (false);
		this.rightTabLine.SetActive (true);
		this.missionPrefab.SetActive (true);
		this.messageLabel.text = string.Empty;

		int count = 0;
		Garveto.UserMissionListModel.UserMissionModel userMissionModel = SingletonMonoBehaviour<Garveto.UserMissionListModel>.Instance.Get (2);
		foreach (Garveto.MasterMissionListModel.MasterMissionModel masterMissionModel in SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.GetSortMasterMissionListModel()) {
			if (masterMissionModel.missionType == 2) {
				GameObject obj = Instantiate (this.missionPrefab) as GameObject;
				obj.transform.SetParent (this.missionList.transform);
				float posY = 300.0f - count * 110.0f;
				obj.transform.localPosition = new Vector3 (0.0f, posY, 0.0f);
				obj.transform.localScale = Vector3.one;
				MissionListItem missionListItem = obj.GetComponent<MissionListItem> ();
				missionListItem.masterMissionModel = masterMissionModel;
				missionListItem.userMissionModel = userMissionModel;
				this.missionObjects.Add (obj);
				
				count++;
			}
		}

		this.missionPrefab.SetActive (false);
	}

	public void RightTabEvent ()
	{
		foreach (GameObject obj in this.missionObjects) {
			Destroy (obj);
		}
		this.missionObjects.Clear ();

		this.leftTabLine.SetActive (true);
		this.centerTabLine.SetActive (true);
		this.rightTabLine.SetActive (false);
		this.missionPrefab.SetActive (true);
		this.messageLabel.text = "なし";

		this.missionPrefab.SetActive (false);
	}

	public void OkButtonEvent ()
	{
		if (this.isPress) {
			return;
		}
		this.isPress = true;

		if (this.callback != null) {
			this.callback ();
		}

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("popup_end");
		this.animations.PlayQueued ("PopupEnd", QueueMode.CompleteOthers);
	}

	private void destroy ()
	{
		Destroy (this.gameObject);
	}

	void OnDestroy ()
	{
		Resources.UnloadUnusedAssets ();
	}
}
