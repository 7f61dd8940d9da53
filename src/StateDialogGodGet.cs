using UnityEngine;
using Garveto;

public class StateDialogGodGet : SingletonMonoBehaviour<StateDialogGodGet>
{
	[SerializeField]
	public Animation animations;
	[SerializeField]
	public Animation animationEgg;
	[SerializeField]
	GameObject kamifubuki;
	[SerializeField]
	public UILabel messageLabel;
	[SerializeField]
	public UISprite characterSprite;

	// using
	private bool isPress = false;

	// callback
	public Callback callback;
	public delegate void Callback ();

	public void Awake ()
	{
		if (this != SingletonMonoBehaviour<StateDialogGodGet>.Instance) {
			Destroy (this.gameObject);
			return;
		}
	}

	void Start ()
	{
#if UNITY_EDITOR
		Debug.Log ("name : StateDialogGodGet");
#endif

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("search_result");
	}

	void Update ()
	{
		if (!this.animationEgg.isPlaying) {
			this.kamifubuki.SetActive (true);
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
