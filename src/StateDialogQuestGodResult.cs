using UnityEngine;
using Garveto;

public class StateDialogQuestGodResult : SingletonMonoBehaviour<StateDialogQuestGodResult>
{
	[SerializeField]
	public Animation animations;
	[SerializeField]
	public GameObject gokou;
	[SerializeField]
	public UILabel title;
	[SerializeField]
	public UILabel message;
	[SerializeField]
	public UILabel messageBefore;
	[SerializeField]
	public UILabel messageAfter;
	[SerializeField]
	public GameObject OKButton;

	public string musicName = "search_result";

	// using
	private bool isPress = false;
	private float time = 0.0f;

	// callback
	public Callback callback;
	public delegate void Callback ();

	public void Awake ()
	{
		if (this != SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance) {
			Destroy (this.gameObject);
			return;
		}
	}

	void Start ()
	{
#if UNITY_EDITOR
		Debug.Log ("name : StateDialogQuestGodResult");
#endif

		this.OKButton.SetActive (false);

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect (this.musicName);
	}

	void Update ()
	{
		if (this.gokou != null) {
			this.gokou.transform.Rotate (0, 0, 0.2f);
		}

		this.time += Time.deltaTime;
		if (3.0f < this.time) {
			this.OKButton.SetActive (true);
		}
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
