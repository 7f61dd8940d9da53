/*
 * Shows one mission row: a stamp once the user's progress value reaches the master target, a label
 * built from the mission type and target, and the reward item handed to the embedded Item
 * component. The press handlers record the pointer position at press start and measure the
 * distance at press end.
 */
using Garveto;
using UnityEngine;

public class MissionListItem : MonoBehaviour
{
  [SerializeField]
  private UILabel missionLabel;
  [SerializeField]
  private GameObject getButton;
  [SerializeField]
  private GameObject stamp;
  [SerializeField]
  private Item item;

  public MasterMissionListModel.MasterMissionModel masterMissionModel;
  public UserMissionListModel.UserMissionModel userMissionModel;
  private Vector3 position;

  private void Start()
  {
    // The stamp appears at equality too; for example, a target of 10 and a user value of 10 shows
    // it.
    if (this.masterMissionModel.missionValue <= this.userMissionModel.missionValue) {
      this.stamp.SetActive(true);
    } else {
      this.stamp.SetActive(false);
    }

    if (this.masterMissionModel.missionType == 1) {
      this.missionLabel.text = this.masterMissionModel.missionValue + "カ所マスターになる";
    } else if (this.masterMissionModel.missionType == 2) {
      this.missionLabel.text = "なかまを" + masterMissionModel.missionValue + "種あつめる";
    } else {
      // Mission types other than 1 and 2 get an empty label.
      this.missionLabel.text = string.Empty;
    }

    this.item.masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(this.masterMissionModel.itemId);
  }

  private void Update()
  {
  }

  public void PressStartEvent()
  {
    this.position = Input.mousePosition;
  }

  public void PressEndEvent()
  {
    float dis = Vector3.Distance(this.position, Input.mousePosition);
    if (dis < 25.0f) {
    }
  }
}
