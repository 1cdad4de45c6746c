/*
 * Holds the joint buttons of one transition type on a location panel. Lookup scans the list for an
 * exact index match, returns the first hit, and returns null if none matches. Refresh
 * re-initializes every button with its connected state from the map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	public class LocationJointsGroup : MonoBehaviour
	{
		[SerializeField] private List<JointConnectorButton> _gatewayButtons;

		public JointConnectorButton GetGatewayJoint(int index)
		{
			foreach (var gateway in _gatewayButtons)
			{
				if (gateway.GatewayIndex.Equals(index))
				{
					return gateway;
				}
			}

			return null;
		}

		public void Refresh(GameLocation location, JointConnectionController jointsController, WorldConnectionsMap connectionsMap)
		{
			foreach (var button in _gatewayButtons)
			{
				// The address combines the location's ID with the button's own signed gateway
				// index.
				var hasConnection = connectionsMap.HasConnection(
					new LocationAddress(location.UniqueInternalID, button.GatewayIndex), true, true);
				
				button.Initialize(location, jointsController, hasConnection);
			}
		}
	}
}
