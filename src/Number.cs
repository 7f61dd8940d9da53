/*
 * Drives one number tile: its mesh spins every frame, an operator icon can be shown above it, and
 * a blink and color-change animation can be played on it. Start clears the icon and runs the
 * color-change coroutine at once. SetOperatorSprite turns operatorNumber into an icon and, for any
 * operator other than None, also plays a sound, lifts the tile and starts the blink animation.
 * PlayNumberChangeAnimation waits, then picks the color sprite from type.
 */
using UnityEngine;
using System.Collections;

public class Number : MonoBehaviour
{
	/// <summary>
	/// Meshレンダラー.
	/// </summary>
	[SerializeField]
	public MeshRenderer numberMeshRenderer;
	/// <summary>
	/// 数字ラベル.
	/// </summary>
	[SerializeField]
	public UILabel numberTextLabel;
	/// <summary>
	/// 演算子.
	/// </summary>
	[SerializeField]
	UISprite operatorSprite;
	/// <summary>
	/// 色変更用スプライト.
	/// </summary>
	[SerializeField]
	UISprite colorChangeSprite;
	/// <summary>
	/// 点滅オブジェクト.
	/// </summary>
	[SerializeField]
	GameObject blinkObjects;
	/// <summary>
	/// アニメーション.
	/// </summary>
	[SerializeField]
	Animation animations;
	/// <summary>
	/// 数字.
	/// </summary>
	public int number;
	/// <summary>
	/// 文字タイプ.
	/// </summary>
	public int type;
	/// <summary>
	/// 演算子.
	/// </summary>
	public StateQuestNumber.Operator operatorNumber;

	void Start()
	{
		operatorSprite.spriteName = string.Empty;
		// Passing 0 overrides the 2-second default, so the color sprite is set without delay.
		StartCoroutine(PlayNumberChangeAnimation(0f));
	}

	void Update(){
		// Turns 0.5 degrees about Y each frame, so the spin speed follows the frame rate.
		numberMeshRenderer.gameObject.transform.Rotate(0,0.5f,0);
	}

	/// <summary>
	/// 演算子スプライトをセット.
	/// </summary>
	public void SetOperatorSprite()
	{
		if (operatorNumber == StateQuestNumber.Operator.Addition)
		{
			operatorSprite.spriteName = "icon_+";
		}
		else if (operatorNumber == StateQuestNumber.Operator.Subtraction)
		{
			operatorSprite.spriteName = "icon_-";
		}
		else if (operatorNumber == StateQuestNumber.Operator.Multiplication){
			operatorSprite.spriteName = "icon_×";
		}
		else if (operatorNumber == StateQuestNumber.Operator.Division)
		{
			operatorSprite.spriteName = "icon_÷";
		}
		else
		{
			// None and any other value clear the icon.
			operatorSprite.spriteName = string.Empty;
		}

		if (operatorNumber != StateQuestNumber.Operator.None)
		{
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("list");
			// Adds 100 to local Y on every call with an operator; two such calls lift the tile
			// 200.
			this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x,this.gameObject.transform.localPosition.y + 100,this.gameObject.transform.localPosition.z);
			blinkObjects.SetActive(true);
			animations.Play();
		}
	}

	/// <summary>
	/// 数字を色変更アニメーション.
	/// </summary>
	public IEnumerator PlayNumberChangeAnimation(float wait_time = 2f)
	{
		yield return new WaitForSeconds(wait_time);
		// For example, type 2 selects the sprite "Shine_2".
		colorChangeSprite.spriteName = "Shine_" + type;
		blinkObjects.SetActive(true);
		animations.Play();
	}
}
