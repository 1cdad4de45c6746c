/*
 * Holds inspector-assigned references to notification widgets, two debug text labels, an FPS label
 * and a trajectory debugger, and exposes them read-only through properties, which other code
 * reaches through UI.Staff.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
	public class UIStaff : MonoBehaviour
	{
		[SerializeField] private NotificationPanel _notificationPanel;
		[SerializeField] private TextMeshProUGUI _debugText;
		[SerializeField] private TextMeshProUGUI _altDebugText;
		[SerializeField] private FpsLabel _debugFpsLabel;
		[SerializeField] private TrajectoryDebugger _trajectoryDebugger;
		[SerializeField] private LocationNotification _locationNotification;
		
		public NotificationPanel NotificationPanel => _notificationPanel;
		public LocationNotification LocationNotification => _locationNotification;
		public TextMeshProUGUI DebugText => _debugText;
		public TextMeshProUGUI AltDebugText => _altDebugText;
		public FpsLabel DebugFpsLabel => _debugFpsLabel;
		public TrajectoryDebugger TrajectoryDebugger => _trajectoryDebugger;
	}
}
