/*
 * Lets keyboard or gamepad input drive a TMP_Dropdown. Confirming stores the current value,
 * captures input and opens the list. ProcessInput then moves a local index up and down the list;
 * Confirm commits that index and Back discards it. The open list is found as the dropdown child at
 * _runtimeDropdownChildIndex, and LateUpdate keeps the highlighted item scrolled into view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class DropdownWrapper : Navigable
	{
		[SerializeField]
		private TMP_Dropdown _dropdown;

		/// <summary>
		/// If the dropdown has no child at this index, ProcessInput treats the list as closed and
		/// releases input.
		/// </summary>
		[SerializeField]
		private int _runtimeDropdownChildIndex = 3;

		[SerializeField]
		private Image _border;

		/// <summary>
		/// The highlighted option while the list is open. It is copied from the dropdown on open
		/// and written back only on Confirm.
		/// </summary>
		private int _currentValue;

		private readonly Timer _keyThresholdTimer = new Timer();

		public override void Select()
		{
			_border.gameObject.SetActive(!IsInputCaptured);
		}

		public override void Diselect()
		{
			_border.gameObject.SetActive(false);
		}

		public override void EvaluateConfirm()
		{
			_currentValue = _dropdown.value;
			IsInputCaptured = true;
			_dropdown.Show();
		}

		public override void UncaptureInput()
		{
			base.UncaptureInput();
			_dropdown.Hide();
		}

		public override void ProcessInput()
		{
			if (_dropdown.transform.childCount <= _runtimeDropdownChildIndex)
			{
				UncaptureInput();
				return;
			}
			int count = _dropdown.options.Count;
			ScrollRect component = _dropdown.transform.GetChild(_runtimeDropdownChildIndex).GetComponent<ScrollRect>();
			InputController instance = SingletonMonoBehaviour<InputController>.Instance;
			int tickCount;
			Vector2 axis = instance.GetAxis("UI", "Movement", out tickCount, SingletonMonoBehaviour<GameSettings>.Instance.KeyThreshold, _keyThresholdTimer);
			if (axis.y > 0f)
			{
				if (_currentValue > 0)
				{
					_currentValue--;
					// Item objects sit one position after their option index in the content, so
					// option 0 is child 1 and option 2 is child 3.
					Selectable component2 = component.content.transform.GetChild(_currentValue + 1).gameObject.GetComponent<Selectable>();
					if (component2 != null)
					{
						component2.Select();
						SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
					}
				}
			}
			else if (axis.y < 0f)
			{
				if (_currentValue < count - 1)
				{
					_currentValue++;
					Selectable component3 = component.content.transform.GetChild(_currentValue + 1).gameObject.GetComponent<Selectable>();
					if (component3 != null)
					{
						component3.Select();
						SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
					}
				}
			}
			else if (instance.IsKeyDown("Confirm", "UI"))
			{
				_dropdown.value = _currentValue;
				_dropdown.Hide();
				IsInputCaptured = false;
				SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
			}
			else if (instance.IsKeyDown("Back", "UI"))
			{
				// Back closes the list without writing _currentValue, so the dropdown keeps its
				// previous value.
				_dropdown.Hide();
				IsInputCaptured = false;
				SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
			}
		}

		private void Awake()
		{
			_keyThresholdTimer.Start();
		}

		private void LateUpdate()
		{
			// The childCount check skips scrolling once the list object is gone, even while input
			// is still captured.
			if (IsInputCaptured && _dropdown.transform.childCount > _runtimeDropdownChildIndex)
			{
				ScrollRect component = _dropdown.transform.GetChild(_runtimeDropdownChildIndex).GetComponent<ScrollRect>();
				GameObject gameObject = component.content.transform.GetChild(_currentValue + 1).gameObject;
				UnityHelper.RefreshScrollRectPositionY(component, component.content, gameObject.transform as RectTransform);
			}
		}
	}
}
