/*
 * A clickable marker for one gateway index of a location that forwards every click to the
 * connection controller, which handles pairing. Initialize binds the location and controller and
 * chooses the active or normal background from whether the joint already has a connection. It must
 * run before any click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class JointConnectorButton : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField] private int _gatewayIndex;
		
		[SerializeField] private Image _background;

		[SerializeField] private Text _indexLabel;

		[SerializeField] private Color[] _colors;

		[SerializeField] private Sprite _normalBgSprite;

		[SerializeField] private Sprite _activeBgSprite;
		
		public GameLocation Location { get; private set; }
		
		private JointConnectionController _controller;
		
		
		public int GatewayIndex => _gatewayIndex;

		public void Initialize(GameLocation gameLocation, JointConnectionController controller, bool hasActiveConnection)
		{
			Location = gameLocation;
			
			_controller = controller;

			_background.sprite = hasActiveConnection ? _activeBgSprite : _normalBgSprite;

			if (_indexLabel != null)
			{
				// _colors needs at least |index|+1 entries. Indices -2 and 2 share the same color
				// and both show the label "2".
				_indexLabel.color = _colors[Mathf.Abs(GatewayIndex)];
				_indexLabel.text = Mathf.Abs(GatewayIndex).ToString();
			}
		}

		public void MakeActiveBackground(bool val)
		{
			_background.sprite = val ? _activeBgSprite : _normalBgSprite;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			_controller.Connect(this);
		}
	}
}
