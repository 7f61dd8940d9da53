using System.Collections.Generic;
using UnityEngine;
using Garveto;

public class StateDialogRankingList : SingletonMonoBehaviour<StateDialogRankingList>
{
	[SerializeField]
	public Animation animations;
	[SerializeField]
	GameObject rankingList;
	[SerializeField]
	GameObject rankingItemPrefab;
	[SerializeField]
	UILabel titleLabel;

	// using
	private bool isPress = false;

	// callback
	public Callback callback;
	public delegate void Callback ();

	public void Awake ()
	{
		if (this != SingletonMonoBehaviour<StateDialogRankingList>.Instance) {
			Destroy (this.gameObject);
			return;
		}
	}

	void Start ()
	{
#if UNITY_EDITOR
		Debug.Log ("name : StateDialogRankingList");
#endif

		int totalRanking = SingletonMonoBehaviour<UserRankingListModel>.Instance.GetList ().Count;
		UserRankingListModel.UserRankingModel userRanking = SingletonMonoBehaviour<UserRankingListModel>.Instance.Get ();
		if (userRanking.rankingId == 0) {
			this.titleLabel.text = "グループランキング :  --  / -- 位";
		} else {
			this.titleLabel.text = "グループランキング : " + userRanking.isOwnRanking + " / " + totalRanking + " 位";
		}

		this.setList ();
	}

	void Update ()
	{
	}

	private void setList ()
	{
		Dictionary<int, UserRankingListModel.UserRankingModel> rankingDictionary = SingletonMonoBehaviour<UserRankingListModel>.Instance.GetList ();
		int count = 0;
		foreach (UserRankingListModel.UserRankingModel rankingModel in rankingDictionary.Values) {
			GameObject obj = Instantiate (this.rankingItemPrefab) as GameObject;
			obj.transform.SetParent (this.rankingList.transform);
			float posY = 180.0f - count * 150.0f;
			obj.transform.localPosition = new Vector3 (0.0f, posY, 0.0f);
			RankingListItem rankingListItem = obj.GetComponent<RankingListItem> ();
			rankingListItem.userRankingModel = rankingModel;
			count++;
		}

		this.rankingItemPrefab.SetActive (false);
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
