using UnityEngine;
using Garveto;

/// <summary>
/// One of the three travel entries of the home bar (StateHomeBar.travelParent1..3).
/// </summary>
public class TravelParent : MonoBehaviour
{
	public MasterTravelListModel.MasterTravelModel masterTravelModel;
	public int order;
}
