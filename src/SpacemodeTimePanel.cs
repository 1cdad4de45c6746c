/*
 * Drives the space-mode clock panel: the date and time labels, the time-scale buttons and label,
 * and the flight progress bar. ProcessUpdate is not a Unity callback and has to be called from
 * outside every frame. Initialize syncs the button selection and the stored time scale to the
 * current SpaceTime. _prevPaused and _prevTimeScale let ProcessUpdate redraw the mode label only
 * when the pause state or time scale changes. While paused, the label holds the pause text and
 * RefreshTimeScaleLabel leaves it alone.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class SpacemodeTimePanel : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _dateLabel;
		[SerializeField] private TextMeshProUGUI _timeLabel;
		[SerializeField] private TextMeshProUGUI _timeModeLabel;
		[SerializeField] private TimeScaleButton[] _timeScaleButtons;
		[SerializeField] private GameObject _flightBar;
		[SerializeField] private Image _flightProgressBar;
		
		
		[Inject] private readonly SpaceTime _spaceTime;
		[Inject] private readonly TravelMetadata _travelMetadata;

		public float LastTravelDist { get; set; }
		
		private bool _prevPaused;
		private TimeScale _prevTimeScale;

		public void Initialize()
		{
			_prevTimeScale = _spaceTime.TimeScale;
			foreach (var button in _timeScaleButtons)
			{
				button.MakeSelected(button.TimeScale == _spaceTime.TimeScale);
			}
			RefreshTimeScaleLabel();
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
		
		private void Awake()
		{
			foreach (var button in _timeScaleButtons)
			{
				// Button handlers are added once in Awake, while the language and text-size
				// handlers follow OnEnable and OnDisable.
				button.OnClicked += TimeModeButtonOnClicked;
			}
		}

		private void OnEnable()
		{
			Singleton<Localization>.Instance.OnLangChanged += OnLangChanged;
			SingletonMonoBehaviour<GameSettings>.Instance.OnLargeTextChanged += OnLargeTextOptionChanged;
		}

		private void OnDisable()
		{
			// The singletons may already be gone during shutdown, so each one is checked before
			// unsubscribing.
			if (Singleton<Localization>.Instance != null)
			{
				Singleton<Localization>.Instance.OnLangChanged -= OnLangChanged;
			}

			if (SingletonMonoBehaviour<GameSettings>.Instance != null)
			{
				SingletonMonoBehaviour<GameSettings>.Instance.OnLargeTextChanged -= OnLargeTextOptionChanged;
			}
		}

		private void TimeModeButtonOnClicked(TimeScaleButton obj)
		{
			// During travel the time scale cannot be changed, so the clicked button is deselected
			// and SpaceTime is left as it is.
			if (_travelMetadata.IsInTravel)
			{
				obj.MakeSelected(false);
				return;
			}
			_spaceTime.TimeScale = obj.TimeScale;
			RefreshTimeScaleLabel();
		}
		


		private void RefreshTimeScaleLabel()
		{
			// Keeps the pause text on the label while paused; callers clear _prevPaused first when
			// they need a redraw.
			if (_prevPaused)
			{
				return;
			}
			foreach (var button in _timeScaleButtons)
			{
				button.MakeSelected(button.TimeScale == _spaceTime.TimeScale);
			}
			switch (_spaceTime.TimeScale)
			{
				case TimeScale.DynamicTravel:
					_timeModeLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.onway"));
					Localization.ActualizeFontAndSize(_timeModeLabel);
					break;
				case TimeScale.TutorialPause:
					_timeModeLabel.text = "";
					break;
				case TimeScale.X1:
					_timeModeLabel.text = "x1";
					Localization.ActualizeFontAndSize(_timeModeLabel);
					break;
				case TimeScale.X4:
					_timeModeLabel.text = "x4";
					Localization.ActualizeFontAndSize(_timeModeLabel);
					break;
				case TimeScale.X10:
					_timeModeLabel.text = "x10";
					Localization.ActualizeFontAndSize(_timeModeLabel);
					break;
				case TimeScale.X100:
					_timeModeLabel.text = "x100";
					Localization.ActualizeFontAndSize(_timeModeLabel);
					break;
			}
			// Runs again after the switch so the cases that set no font, such as TutorialPause or
			// a value not listed, still get the current font and size.
			Localization.ActualizeFontAndSize(_timeModeLabel);
			
		}

		public void ProcessUpdate()
		{
			
			bool paused = _spaceTime.Paused;
			//HIDE IF PAUSED
			if (_travelMetadata.IsInTravel && !paused)
			{
				_flightBar.SetActive(true);
				_flightProgressBar.fillAmount = _travelMetadata.FlightTimeNorm;
			}
			else
			{
				_flightBar.SetActive(false);
			}
			
			
			// The buttons and label change only when the pause state flips, not on every frame.
			if (paused != _prevPaused)
			{
				foreach (var button in _timeScaleButtons)
				{
					button.FreezeAnimation(paused);
				}
				
				if (paused)
				{
					_timeModeLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.pause"));
					Localization.ActualizeFontAndSize(_timeModeLabel);
				}
				else
				{
					// Cleared before the call, since RefreshTimeScaleLabel returns early while
					// _prevPaused is true.
					_prevPaused = false;
					RefreshTimeScaleLabel();
				}

				_prevPaused = paused;
			}
			else if (_prevTimeScale != _spaceTime.TimeScale)
			{
				_prevPaused = false;
				RefreshTimeScaleLabel();
				_prevTimeScale = _spaceTime.TimeScale;
			}

			//--- REFRESH TIME ---
			_dateLabel.text =  "<mspace=0.55em>" + _spaceTime.Time.ToString(SingletonMonoBehaviour<GameSettings>.Instance.DateFormat, 
				CultureInfo.InvariantCulture) + "</mspace>";

			FormatHelper.FormatTime(_spaceTime.Time, out string hours, out string minutes, SingletonMonoBehaviour<GameSettings>.Instance.TimeFormat);
			_timeLabel.text = "<mspace=0.55em>" + hours + "</mspace> " + minutes;
			
			
		}
		
		private void OnLangChanged()
		{
			// When the space HUD screen is showing, the label is given the pause text in the new
			// language; otherwise only the travel label is translated.
			if (UI.IsAnyShowing(typeof(SpaceHudScreen)))
			{
				_timeModeLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.pause"));
			}
			else if (_spaceTime.TimeScale == TimeScale.DynamicTravel)
			{
				_timeModeLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.onway"));
			}
			
			Localization.ActualizeFontAndSize(_timeModeLabel);
		}

		private void OnLargeTextOptionChanged()
		{
			Localization.ActualizeFontAndSize(_timeModeLabel);
		}
	}
}
