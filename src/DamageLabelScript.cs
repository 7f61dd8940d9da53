/*
 * Destroys its own GameObject when the animation end event is invoked.
 */
using UnityEngine;

public class DamageLabelScript : MonoBehaviour
{
	[SerializeField]
	public UILabel damageLabel;
	[SerializeField]
	public Animation animations;

	void Start ()
	{

	}

	void Update ()
	{

	}

	public void AnimationEndEvent ()
	{
		Destroy (gameObject);
	}
}
