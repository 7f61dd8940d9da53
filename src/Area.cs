/*
 * Drives one area button: a press records its areaId into StateGod and moves it to
 * PrefectureStart, and once PlayDestroyAnimation is called each Update shrinks the object until it
 * is destroyed.
 */
using UnityEngine;

public class Area : MonoBehaviour
{
	[SerializeField]
	public UILabel areaLabel;
	[SerializeField]
	public UILabel godCountLabel;
	[SerializeField]
	public GameObject godFinishCountObject;
	[SerializeField]
	public UILabel godFinishCountLabel;
	[SerializeField]
	public GameObject eggSpriteObject;
	public int areaId;
	private bool destroyAnimation = false;
	private float time = 0;

	void Start ()
	{
	}

	void Update ()
	{
		if (!destroyAnimation) {
			return;
		}
		// time keeps accumulating, so each frame subtracts a larger step: starting at x=2 with
		// 0.1s frames, x goes 1.9, 1.7, 1.4, 1.0, then 0.5 and the object is destroyed; z is
		// forced to 0.
		time += Time.deltaTime;
		gameObject.transform.localScale = new Vector3 (gameObject.transform.localScale.x - time, gameObject.transform.localScale.y - time, 0);
		if (gameObject.transform.localScale.x < 1f) {
			Destroy (gameObject);
		}
	}

	public void SetTutorial ()
	{
		// Adds 300 to the NGUI depth of each active child label and sprite, so they sort above
		// widgets of lower depth.
		UILabel[] labels = gameObject.GetComponentsInChildren<UILabel> ();
		foreach (UILabel label in labels) {
			label.depth += 300;
		}
		UISprite[] sprites = gameObject.GetComponentsInChildren<UISprite> ();
		foreach (UISprite sprite in sprites) {
			sprite.depth += 300;
		}
	}

	public void PressEvent ()
	{
		// Presses are ignored while StateGod reports taps disabled.
		if (!StateGod.Instance.isTappable) {
			return;
		}
		SoundManager.Instance.PlaySoundEffect ("popup_start");
		StateGod.Instance.areaId = areaId;
		StateGod.Instance.godSubState = StateGod.GodSubState.PrefectureStart;
	}

	public void PlayDestroyAnimation ()
	{
		destroyAnimation = true;
	}
}
