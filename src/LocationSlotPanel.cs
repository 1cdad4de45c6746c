/*
 * A UI card for one location in the world graph that edits the location type and custom ID, labels
 * the world entry point, and holds one joint group per transition type. RefreshJoints leaves only
 * the current type's group active, and GetGatewayJoint routes lookups to the matching group.
 * Dragging moves the card and redraws the controller's lines; on drag end, the local position is
 * stored in the location and DataChanged is raised. A click completes a pending joint selection if
 * there is one; otherwise it selects the card. Initialize must run before user input, since every
 * handler uses the location and controller.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	[RequireComponent(typeof(Image))]
	public class LocationSlotPanel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
	{
		public event Action DataChanged = () => { };

		public event Action<LocationSlotPanel> ExecuteEditLocation = (_) => { };

		public event Action<LocationSlotPanel> ExecuteSelectSlot = (_) => { };
		
		[SerializeField]
		private Button _editLocationButton;

		[SerializeField] private Button _editCustomIdButton;

		[SerializeField] private Text _upperLabelLabel;

		[SerializeField] private Text _locationCustomIdLabel;

		[SerializeField] private Text _noLocationWarning;
		
		[SerializeField] 
		private EditLocationDescPanel _editLocationCustomIdPanel;
		
		[SerializeField]
		private Dropdown _locationTypeDropdown;

		[SerializeField] 
		private Image _selectedBorder;

		[SerializeField] 
		private LocationJointsGroup _liftJoints;

		[SerializeField] 
		private LocationJointsGroup _laddersJoints;

		[SerializeField] 
		private LocationJointsGroup _horizontalJoints;
		
		[SerializeField] 
		private LocationJointsGroup _spaceshipJoints;

		[SerializeField] 
		private LocationJointsGroup _portalJoints;
		
		private GameLocation _location;

		private JointConnectionController _jointController;

		private Vector3 _prevGlobPos;

		private bool _isStartLocation;

		public GameLocation Location => _location;

		public void Initialize(JointConnectionController jointController, GameLocation location, bool isStartLocation)
		{
			_jointController = jointController;
			
			_location = location;

			_isStartLocation = isStartLocation;
			
			// In Unity UI, assigning Dropdown.value fires onValueChanged when the value differs.
			// Once Start has registered the listener, this can raise DataChanged.
			_locationTypeDropdown.value = (int) location.Type;
			
			_locationCustomIdLabel.text = location.CustomID;
			
			RefreshVisual(isStartLocation);
		}

		public void ShowNoLocationWarning(bool val)
		{
			_noLocationWarning.gameObject.SetActive(val);
		}
		
		public void RefreshVisual(bool isStartLocation)
		{
			_isStartLocation = isStartLocation;
			
			if (isStartLocation)
			{
				_upperLabelLabel.text = "World Entry Point";
				
				_upperLabelLabel.enabled = true;
			}
			else
			{
				_upperLabelLabel.enabled = false;
			}
		}

		/// <summary>
		/// Hides all five groups before showing one. transitionType must be one of the five listed,
		/// because active is dereferenced without a check.
		/// </summary>
		public void RefreshJoints(TransitionType transitionType, WorldConnectionsMap connectionsMap)
		{
			_liftJoints.gameObject.SetActive(false);
			
			_horizontalJoints.gameObject.SetActive(false);
			
			_laddersJoints.gameObject.SetActive(false);
			
			_spaceshipJoints.gameObject.SetActive(false);
			
			_portalJoints.gameObject.SetActive(false);

			LocationJointsGroup active = null;

			switch (transitionType)
			{
				case TransitionType.Ladders:	active = _laddersJoints; break;
				
				case TransitionType.Horizontal:	active = _horizontalJoints; break;
				
				case TransitionType.Lifts:		active = _liftJoints; break;
				
				case TransitionType.Spaceships:	active = _spaceshipJoints; break;
				
				case TransitionType.BramfaturaPortals:	active = _portalJoints; break;
			}
			
			active.gameObject.SetActive(true);
			
			active.Refresh(_location, _jointController, connectionsMap);
		}

		public JointConnectorButton GetGatewayJoint(TransitionType transitionType, int gatewayIndex)
		{
			switch (transitionType)
			{
				case TransitionType.Horizontal : return _horizontalJoints.GetGatewayJoint(gatewayIndex);

				case TransitionType.Ladders : return _laddersJoints.GetGatewayJoint( gatewayIndex);

				case TransitionType.Lifts: return _liftJoints.GetGatewayJoint(gatewayIndex);
				
				case TransitionType.Spaceships: return _spaceshipJoints.GetGatewayJoint(gatewayIndex);
				
				case TransitionType.BramfaturaPortals: return _portalJoints.GetGatewayJoint(gatewayIndex);
			}

			return null;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			_selectedBorder.enabled = true;
			
			// Zero marks "no previous point", so the first OnDrag only records a position and does
			// not move the card.
			_prevGlobPos = Vector3.zero;
			
			transform.SetAsLastSibling();
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(
				    (RectTransform)transform, Input.mousePosition, null, out var globPos))
			{
				return;
			}

			// Moving by the frame-to-frame delta, rather than to the pointer, keeps the grab point
			// under the cursor.
			var moveVec = globPos - _prevGlobPos;

			if (_prevGlobPos != Vector3.zero)
			{
				transform.position += moveVec;
				
				_jointController.RefreshConnectionLines();
			}
			
			_prevGlobPos = globPos;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			_selectedBorder.enabled = false;
			
			// Stores the local position, not the world position, as the location's graph
			// coordinates.
			var locPos = transform.localPosition;
			
			_location.PositionInGraph = new Vector2(locPos.x, locPos.y);
			
			DataChanged();
		}

		private void Start()
		{
			_locationTypeDropdown.onValueChanged.AddListener(OnLocationTypeDropdownValueChanged);

			_editLocationButton.onClick.AddListener(OnEditLocationButtonClicked);

			_editCustomIdButton.onClick.AddListener(OnEditDescButtonClicked);
			
			_editLocationCustomIdPanel.OnClosed += OnUserIdChanged;
		}

		private void OnLocationTypeDropdownValueChanged(int arg0)
		{
			var prev = _location.Type;
			
			_location.Type = (LocationType)arg0;

			// The warning is updated only on an actual type change: shown for Static and hidden
			// otherwise. DataChanged is raised even when the type did not change.
			if (prev != _location.Type)
			{
				ShowNoLocationWarning(_location.Type == LocationType.Static);
			}
			
			DataChanged();
			
			RefreshVisual(_isStartLocation);
		}

		private void OnEditLocationButtonClicked()
		{
			ExecuteEditLocation(this);
		}

		private void OnEditDescButtonClicked()
		{
			_editLocationCustomIdPanel.Show(_location.CustomID);
			
			// Hidden while the ID editor is open. OnUserIdChanged shows it again whether the edit
			// was confirmed or not.
			_editLocationButton.gameObject.SetActive(false);
		}

		private void OnUserIdChanged(bool arg1, string arg2)
		{
			// The ID and label are updated only when the first argument is true.
			if (arg1)
			{
				_location.CustomID = arg2;
				
				_locationCustomIdLabel.text = arg2;
				
				DataChanged();
			}
			
			_editLocationButton.gameObject.SetActive(true);
		}

		public void Diselect()
		{
			_selectedBorder.enabled = false;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// While a joint is pending, a click on the card picks this card's matching joint
			// instead of selecting the card.
			if (_jointController.IsSelectionActive)
			{
				_jointController.Connect(this);
				
				return;
			}
			
			_selectedBorder.enabled = true;
			
			ExecuteSelectSlot(this);
		}
	}
}
