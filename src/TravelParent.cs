using UnityEngine;
using Garveto;

/// <summary>
/// One of the three travel entries of the home bar (StateHomeBar.travelParent1..3).
/// </summary>
public class TravelParent : MonoBehaviour
{
	public MasterTravelListModel.MasterTravelModel masterTravelModel;
	public int order;

	/// <summary>
	/// A press on the entry opens its travel's quests, as StateHomeBar leaves them to it: the
	/// children are hidden first (InitializeTravelChild), this entry's arrow (arrowChild1..3 by
	/// order) points at them, and the travel's quests (masterTravelModel.questIds) fill the five
	/// TravelChild slots in order, each given the travel and its quest before its object is shown,
	/// since TravelChild reads questId in OnEnable. TravelBackEvent closes them (Children).
	/// </summary>
	public void PressEvent()
	{
		StateHomeBar homeBar = SingletonMonoBehaviour<StateHomeBar>.Instance;
		homeBar.InitializeTravelChild();
		GameObject[] arrows = { homeBar.arrowChild1, homeBar.arrowChild2, homeBar.arrowChild3 };
		arrows[order - 1].SetActive(true);

		TravelChild[] children = { homeBar.travelChild1, homeBar.travelChild2, homeBar.travelChild3, homeBar.travelChild4, homeBar.travelChild5 };
		GameObject[] childObjects = { homeBar.travelChildObject1, homeBar.travelChildObject2, homeBar.travelChildObject3, homeBar.travelChildObject4, homeBar.travelChildObject5 };
		for (int i = 0; i < masterTravelModel.questIds.Count && i < children.Length; i++)
		{
			children[i].masterTravelModel = masterTravelModel;
			children[i].questId = masterTravelModel.questIds[i];
			childObjects[i].SetActive(true);
		}

		homeBar.travelSubState = StateHomeBar.TravelSubState.Children;
	}
}
