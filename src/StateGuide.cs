/*
 * Shows queued guide steps one at a time. Each GuideModel moves and scales a pointer texture,
 * shows its message in the upper or lower panel with a randomly picked character, and stores a
 * callback. Steps wait in the static GuideQueue. Start and Update take the head step whenever
 * nothing is playing, and TapEvent runs the stored callback, then advances or clears isPlaying.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateGuide : SingletonMonoBehaviour<StateGuide> {

	[SerializeField]
	public GameObject background;

	[SerializeField]
	public UITexture pointTexture;

	[SerializeField]
	public GameObject upperObjects;

	[SerializeField]
	public GameObject upperCharacter1;

	[SerializeField]
	public GameObject upperCharacter2;

	[SerializeField]
	public GameObject upperCharacter3;

	[SerializeField]
	public UILabel upperMessageLabel;

	[SerializeField]
	public GameObject underObjects;

	[SerializeField]
	public GameObject underCharacter1;

	[SerializeField]
	public GameObject underCharacter2;

	[SerializeField]
	public GameObject underCharacter3;

	[SerializeField]
	public UILabel underMessageLabel;

	public delegate void Callback();
	public Callback callback;

	private bool isPlaying;

	public float positionZ = 450;

	public enum MessagePosition{
		None,
		Upper,
		Under,
	}

	public static Queue<GuideModel> GuideQueue = new Queue<GuideModel>();

	public struct GuideModel{
		public Vector3 pointPosition;
		public Vector3 pointScale;
		public MessagePosition messagePosition;
		public string message;
		public Callback callback;
	}

	public void Awake(){
		// Keeps only the registered singleton; any other copy destroys its whole GameObject.
		if (this != SingletonMonoBehaviour<StateGuide>.Instance) {
			Destroy (gameObject);
			return;
		}
	}//Awake()

	// Use this for initialization
	void Start () {
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("popup_start");
		initialize ();
		// Peek is called without a count check, so at least one GuideModel must be enqueued before
		// this object starts.
		SetGuide (GuideQueue.Peek ());
	}//Start()

	void Update () {
		// Picks up steps enqueued after the queue ran dry, because TapEvent clears isPlaying once
		// nothing is left.
		if (!isPlaying && 0 < GuideQueue.Count) {
			SetGuide (GuideQueue.Peek ());
		}
	}//Update()

	private void initialize () {
		upperObjects.SetActive (false);
		underObjects.SetActive (false);

		upperMessageLabel.text = string.Empty;
		underMessageLabel.text = string.Empty;
	}

	/// <summary>
	/// The head is always dequeued at the end, so callers must pass the model they peeked at the
	/// head. A None position hides both panels but still moves the pointer.
	/// </summary>
	public void SetGuide (GuideModel guideModel) {
		isPlaying = true;

		pointTexture.gameObject.transform.localPosition = guideModel.pointPosition;
		pointTexture.gameObject.transform.localScale = guideModel.pointScale;
		upperObjects.SetActive (guideModel.messagePosition == MessagePosition.Upper);
		underObjects.SetActive (guideModel.messagePosition == MessagePosition.Under);
		setCharacter ();

		upperMessageLabel.text = guideModel.message;
		underMessageLabel.text = guideModel.message;
		callback = guideModel.callback;

		GuideQueue.Dequeue ();
	}

	private void setCharacter () {
		// With int bounds Range excludes the upper bound, so n is 1, 2 or 3 and exactly one
		// character per panel is active.
		int n = UnityEngine.Random.Range (1, 4);

		upperCharacter1.SetActive (n == 1);
		upperCharacter2.SetActive (n == 2);
		upperCharacter3.SetActive (n == 3);
		underCharacter1.SetActive (n == 1);
		underCharacter2.SetActive (n == 2);
		underCharacter3.SetActive (n == 3);
	}

	public void TapEvent () {
		// Taps during a fade are ignored completely, leaving the callback and the queue untouched.
		if (SingletonMonoBehaviour<FadeManager>.Instance.isFading) {
			return;
		}
		if (callback != null) {
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("popup_end");
			callback ();
			// Cleared after running, so a later tap cannot invoke the same step's callback a
			// second time.
			callback = null;
		}
		if (GuideQueue != null && 0 < GuideQueue.Count) {
			SetGuide (GuideQueue.Peek ());
		} else {
			isPlaying = false;
		}
	}

	void OnDestroy () {
		Resources.UnloadUnusedAssets ();
	}
}//StateGuide
