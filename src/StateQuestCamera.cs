/*
 * Eases the quest camera toward a target pose every frame. Start records the camera's starting
 * local pose as the default. The Move methods only set the target position and rotation. Update
 * closes one twentieth of the remaining position gap per frame and slerps the rotation, and
 * OnDestroy puts the default pose back.
 */
using UnityEngine;

public class StateQuestCamera : SingletonMonoBehaviour<StateQuestCamera>
{
	Camera camera3D;

	public Vector3 DefaultPosition;

	Quaternion defaultRotation;

	Vector3 movePosition;

	Quaternion moveRotation;

	void Start() {
		camera3D = SingletonMonoBehaviour<GameController>.Instance.QuestCamera;

		DefaultPosition = camera3D.transform.localPosition;
		defaultRotation = camera3D.transform.localRotation;

		MoveToDefaultPosition();
	}

	void Update() {
		// Movement stops once within 5 units; e.g. 100 units away, one frame moves 5 units and
		// leaves 95, so each step shrinks as the target nears.
		if (5f < Vector3.Distance(camera3D.transform.localPosition, movePosition)) {
			camera3D.transform.localPosition = new Vector3(
				camera3D.transform.localPosition.x + (movePosition.x - camera3D.transform.localPosition.x) / 20f,
				camera3D.transform.localPosition.y + (movePosition.y - camera3D.transform.localPosition.y) / 20f,
				camera3D.transform.localPosition.z + (movePosition.z - camera3D.transform.localPosition.z) / 20f
			);
		}

		camera3D.transform.rotation = Quaternion.Slerp(camera3D.transform.rotation, moveRotation, Time.deltaTime * 2f);
	}

	public void MoveToDefaultPosition() {
		movePosition = DefaultPosition;
		moveRotation = defaultRotation;
	}

	public void MoveToBoard() {
		movePosition = new Vector3(500, 300, 0);
		moveRotation = Quaternion.Euler(new Vector3(0, -90, 0));
	}

	public void MoveToPosition(Vector3 position) {
		movePosition = position;
		moveRotation = defaultRotation;
	}

	void OnDestroy() {
		camera3D.transform.localPosition = DefaultPosition;
		camera3D.transform.rotation = defaultRotation;
	}
}
