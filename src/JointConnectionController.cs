/*
 * Lets the user link gateway joints of location panels for the current transition type and draws
 * each link as a pair of line points. A first click on a joint stores it as the pending start
 * joint. A second click on another joint, or on a location panel that picks the matching joint,
 * validates the pair, writes it to the world's connections map for that transition, and rebuilds
 * the drawn list from the map. Pressing Delete while a joint is pending removes that location's
 * entry connections. Initialize must run before any connect, delete or refresh, because these use
 * the world and the structure editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace MELLAFEN
{
	using LocationsConnection = Tuple<JointConnectorButton, JointConnectorButton>;

	public class JointConnectionController : MonoBehaviour
	{
		/// <summary>
		/// Raised after the connections map changes through a new link or a delete. It starts as an
		/// empty delegate, so it can be invoked without a null check.
		/// </summary>
		public event Action DataChanged = () => { };
		
		[SerializeField] 
		private UILineRenderer _uiLineRenderer;

		[SerializeField] 
		private GameObject _warningPanel;

		private GameWorldStructure _world;
		
		private IWorldStructureEditor _worldStructureEditor;

		/// <summary>
		/// Pending first joint of a link, or null when no selection is in progress. Cleared on
		/// enable so a half-made selection does not survive the object being reactivated.
		/// </summary>
		private JointConnectorButton _startJoint;

		/// <summary>
		/// Joint pairs mirrored from the connections map; each pair becomes two consecutive entries
		/// of the renderer's points.
		/// </summary>
		private List<LocationsConnection> _connections = new List<LocationsConnection>();

		public TransitionType CurrentTransition { get; set; }

		public bool IsSelectionActive => _startJoint != null;

		private void OnEnable()
		{
			_startJoint = null;
		}

		private void Update()
		{
			_warningPanel.SetActive(_startJoint != null);
			
			if (Input.GetKeyDown(KeyCode.Delete) && _startJoint != null)
			{
				var map = _world.GetConnectionsMap(CurrentTransition);
				
				// Only the pending joint's location ID is passed, not its gateway index, so the
				// map's RemoveEntryConnections works on the whole location.
				map.RemoveEntryConnections(_startJoint.Location.UniqueInternalID);

				_startJoint = null;
				
				RefreshConnections(map.Connections);
				
				DataChanged();
			}
		}

		public void Initialize(GameWorldStructure world, IWorldStructureEditor worldStructureEditor)
		{
			_world = world;
			_worldStructureEditor = worldStructureEditor;
		}

		/// <summary>
		/// Resolves both endpoints of every map connection to the panel joint for the current
		/// transition, replaces the local pair list, then redraws the lines.
		/// </summary>
		public void RefreshConnections(IEnumerable<LocationConnection> connections)
		{
			_connections.Clear();

			foreach (var conn in connections)
			{
				var fromPanel = _worldStructureEditor.GetPanel(conn.From.LocationUniqueId);
				
				var toPanel = _worldStructureEditor.GetPanel(conn.To.LocationUniqueId);
				
				var start = fromPanel.GetGatewayJoint(CurrentTransition, conn.From.GatewayIndex);
				
				var end = toPanel.GetGatewayJoint(CurrentTransition, conn.To.GatewayIndex);
				
				_connections.Add(Tuple.Create(start, end));
			}
			
			RefreshConnectionLines();
		}

		/// <summary>
		/// Three cases: no pending joint stores this one; a different joint attempts a link and
		/// always ends the selection, even when validation rejects the pair; clicking the same
		/// joint again cancels.
		/// </summary>
		public void Connect(JointConnectorButton joint)
		{
			if (_startJoint == null)
			{
				_startJoint = joint;
			}
			else if (_startJoint != joint)
			{
				ConnectJoints(_startJoint, joint);
				
				_startJoint = null;
			}
			else
			{
				_startJoint = null;
			}
		}

		/// <summary>
		/// Needs a pending start joint; callers check IsSelectionActive first. Lifts and Ladders
		/// ask the panel for the same index as the start joint. Horizontal asks for the opposite
		/// side. For Spaceships and portals, other stays null and the selection is cancelled.
		/// </summary>
		public void Connect(LocationSlotPanel locationPanel)
		{
			JointConnectorButton other = null;
			
			switch (CurrentTransition)
			{
				case TransitionType.Lifts:
				case TransitionType.Ladders:
					other = locationPanel.GetGatewayJoint(CurrentTransition, _startJoint.GatewayIndex);
					break;
				case TransitionType.Horizontal:
					var index = 0;

					// Opposite-side mapping, e.g. start index 1 looks up index 3 on the clicked
					// panel. Any index outside 0 to 3 keeps index 0.
					switch (_startJoint.GatewayIndex)
					{
						case 0: index = 2; break;
						case 1: index = 3; break;
						case 2: index = 0; break;
						case 3: index = 1; break;
					}
					other = locationPanel.GetGatewayJoint(CurrentTransition, index);
					break;
			}
			
			if (other == null)
			{
				_startJoint = null;
			}
			else
			{
				Connect(other);
			}
		}

		public void RefreshConnectionLines()
		{
			// Two points per connection, e.g. 3 connections give 6 points.
			var lastIndex = _connections.Count * 2;
			
			var points = new Vector2[lastIndex];

			var i = 0;

			var basePoint = _uiLineRenderer.transform.position;
			
			Vector3 offset = _uiLineRenderer.Offset;

			for (var index = 0; index < _connections.Count; index++)
			{
				// Joint world positions are made relative to the renderer's transform and then
				// shifted by its Offset.
				points[i] = _connections[index].Item1.transform.position - basePoint - offset;
				
				points[i + 1] = _connections[index].Item2.transform.position - basePoint - offset;
				
				i += 2;
			}

			_uiLineRenderer.Points = points;
			
			// SetAllDirty makes the UI graphic rebuild with the new points.
			_uiLineRenderer.SetAllDirty();
		}

		/// <summary>
		/// Order matters because the caller passes the first-clicked joint as start. For vertical
		/// kinds, start must be positive and end its negative on another location: start 2 with end
		/// -2 passes, while start -2 with end 2 fails. For Horizontal, the locations must differ
		/// and the end must be on the opposite side (0 with 2, 1 with 3).
		/// </summary>
		private bool IsValidJoints(JointConnectorButton start, JointConnectorButton end)
		{
			switch (CurrentTransition)
			{
				case TransitionType.Lifts:
				case TransitionType.Ladders:
				case TransitionType.Spaceships:
				case TransitionType.BramfaturaPortals:
					
					return Math.Sign(start.GatewayIndex) > 0 &&
						Math.Sign(end.GatewayIndex) < 0 &&
						start.Location != end.Location &&
						start.GatewayIndex == end.GatewayIndex * (-1);
					
				case TransitionType.Horizontal:
					
					if (start.Location == end.Location)
					{
						return false;
					}
					
					switch (start.GatewayIndex)
					{
						case 0: return end.GatewayIndex == 2;
						case 1: return end.GatewayIndex == 3;
						case 2: return end.GatewayIndex == 0;
						case 3: return end.GatewayIndex == 1;
					}
					break;
			}

			return false;
		}

		private void ConnectJoints(JointConnectorButton start, JointConnectorButton end)
		{
			if (!IsValidJoints(start, end))
			{
				return;
			}

			_connections.Add(Tuple.Create(start, end));

			start.MakeActiveBackground(true);
			
			end.MakeActiveBackground(true);
			
			var map = _world.GetConnectionsMap(CurrentTransition);

			// The map receives the end joint first when the start index is not negative. After
			// validation, every vertical pair has a positive start, and horizontal indices 0 to 3
			// also take this branch.
			if (start.GatewayIndex >= 0)
			{
				map.AddConnection(end.Location, end.GatewayIndex, start.Location, start.GatewayIndex);	
			}
			else
			{
				map.AddConnection(start.Location, start.GatewayIndex, end.Location, end.GatewayIndex);	
			}
			
			// Rebuilding from the map replaces the pair added above, so the drawn lines match
			// exactly what the map now holds.
			RefreshConnections(map.Connections);
			
			DataChanged();
		}
	}
}
