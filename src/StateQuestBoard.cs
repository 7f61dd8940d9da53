/*
 * Shows queued labels on a board one at a time. SetQueue adds a label and a callback to the queue.
 * When nothing is running, Update starts the board animation with the label of the entry at the
 * front. AnimationEndEvent then runs that entry's callback and dequeues it, which lets the next
 * entry start.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class StateQuestBoard : SingletonMonoBehaviour<StateQuestBoard>
{
	[SerializeField]
	public Animation animations;

	[SerializeField]
	private UILabel boardLabel;

	private bool isAnimationStart = false;

	public Queue<QueueModel> queue = new Queue<QueueModel>();

	public struct QueueModel {
		public string label;
		public Action callback;
	}

	public void Awake() {
		if (this != SingletonMonoBehaviour<StateQuestBoard>.Instance)
		{
			Destroy(this);
			return;
		}
	}

	void Start() {
		gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, -1000);
	}

	void Update() {
		if (0 < queue.Count && isAnimationStart == false) {
			animationStartEvent();
		}
	}

	public void SetQueue(string label, Action callback) {
		QueueModel result = new QueueModel();
		result.label = label;
		result.callback = callback;
		queue.Enqueue(result);
	}

	private void animationStartEvent() {
		// While any clip is still playing, this returns before setting the flag, so Update tries
		// again next frame.
		if (animations.isPlaying == true) {
			return;
		}

		isAnimationStart = true;
		boardLabel.text = queue.Peek().label;

		animations.PlayQueued("QuestMiddleLabelStart", QueueMode.PlayNow);
	}

	/// <summary>
	/// The callback runs before Dequeue, so its entry stays at the front while it executes; calling
	/// this on an empty queue throws from Peek.
	/// </summary>
	public void AnimationEndEvent() {
		if (queue.Peek().callback != null) {
			queue.Peek().callback ();
		}
		queue.Dequeue();

		isAnimationStart = false;
	}
}
