/*
 * A pressable prefecture entry on a map. When tutorial progress is 5 at start, it raises every
 * child label and sprite by 300 depth so they draw above other widgets. Pressing it plays a sound,
 * then hands prefectureId to StateGod and switches its substate to LocationStart.
 * PlayDestroyAnimation starts a shrink in Update that destroys the object.
 */
using UnityEngine;

public class Prefecture : MonoBehaviour
{
	/// <summary>
	/// 都道府県名ラベル.
	/// </summary>
	[SerializeField]
	public UILabel prefectureLabel;
	/// <summary>
	/// 神数ラベル.
	/// </summary>
	[SerializeField]
	public UILabel godCountLabel;
	/// <summary>
	/// 神クエスト完了オブジェクト
	/// </summary>
	[SerializeField]
	public GameObject godFinishCountObject;
	[SerializeField]
	public UILabel godFinishCountLabel;
	/// <summary>
	/// 最新エッグ表示スプライト.
	/// </summary>
	[SerializeField]
	public GameObject eggSpriteObject;
	/// <summary>
	/// 都道府県ID.
	/// </summary>
	public int prefectureId;

	private bool destroyAnimation;
	private float time;

	void Start(){
		if(SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).tutorialProgress == 5){
			UILabel[] label = this.gameObject.GetComponentsInChildren<UILabel>();
			foreach(var l in label){
				// Adding the same 300 to each widget keeps their order among themselves.
				l.depth = l.depth + 300;
			}
			UISprite[] sprite = this.gameObject.GetComponentsInChildren<UISprite>();
			foreach(var s in sprite){
				s.depth = s.depth + 300;
			}
		}
	}

	void Update(){
		if(!destroyAnimation){
			return;
		}
		time += Time.deltaTime;
		// Because time accumulates, the shrink speeds up each frame; Z scale is set to 0
		// throughout.
		this.gameObject.transform.localScale = new Vector3(this.gameObject.transform.localScale.x - time,this.gameObject.transform.localScale.y - time,0);
		// The object is destroyed once its X scale drops below 1.
		if(this.gameObject.transform.localScale.x < 1){
			Destroy(this.gameObject);
		}
	}
	/// <summary>
	/// 都道府県オブジェクトが押下された場合.
	/// </summary>
	public void PressEvent()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
		SingletonMonoBehaviour<StateGod>.Instance.prefectureId = prefectureId;
		SingletonMonoBehaviour<StateGod>.Instance.godSubState = StateGod.GodSubState.LocationStart;
	}

	public void PlayDestroyAnimation(){
		destroyAnimation = true;
	}

}
