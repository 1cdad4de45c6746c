/*
 * Edits one cargo tab's sort settings through a column of pooled toggles. Configure copies the
 * cargo window's rect, rebuilds the toggles from the tab's current values and links them for
 * up/down navigation. Each toggle writes straight into the MagnumCargoTab: its ExcludeFilter of
 * item classes, its IncludeToSort flag, or its separate melee and ranged weapon flags. Each such
 * change then shows the changes warning. The All toggle rewrites every setting at once, and the
 * caption doubles as a rename field whose end-of-edit stores the name.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	[UIView(GameLoopGroup.Space, false, false)]
	public class ManageCargoTabScreen : MonoBehaviour
	{
		[SerializeField] private RectTransform _window;
		[SerializeField] private CommonButton _backButton;
		[SerializeField] private CommonButton _editTabNameButton;
		[SerializeField] private TextMeshProUGUI _caption;
		[SerializeField] private InputFieldWrapper _inputFieldWrapper;
		[SerializeField] private Transform _content;
		[SerializeField] private ScrollRect _scrollRect;
		[SerializeField] private GameObject _changesWarning;
		[SerializeField] private Pool _togglePool;

		/// <summary>
		/// Set by Configure and cleared on disable, so Configure must run before any toggle or
		/// rename handler fires.
		/// </summary>
		private MagnumCargoTab _tab;
		private int _tabIndex;

		/// <summary>
		/// Kept apart from _toggles because weapons map to two flags rather than to one ItemClass
		/// key; the All handler syncs them directly.
		/// </summary>
		private QToggle _meleeToggle;
		private QToggle _rangeToggle;

		private readonly List<Navigable> _navigables = new List<Navigable>();

		/// <summary>
		/// Class toggles keyed by ItemClass, so the All handler can match each one against
		/// ExcludeFilter; the All, IncludeToSort and weapon toggles go in _otherToggles.
		/// </summary>
		private readonly Dictionary<ItemClass, QToggle> _toggles = new Dictionary<ItemClass, QToggle>();
		private readonly List<QToggle> _otherToggles = new List<QToggle>();

		public void Configure(MagnumCargoTab cargoTab, int tabIndex, RectTransform cargoWindow)
		{
			_tab = cargoTab;
			_tabIndex = tabIndex;

			// Copying pivot, anchors, position and size places this screen exactly over the cargo
			// window.
			_window.pivot = cargoWindow.pivot;
			_window.anchorMin = cargoWindow.anchorMin;
			_window.anchorMax = cargoWindow.anchorMax;
			_window.anchoredPosition = cargoWindow.anchoredPosition;
			_window.sizeDelta = cargoWindow.sizeDelta;

			ShowCaption();

			// Listeners are cleared before pooling so that a reused toggle stops writing to the
			// previous tab.
			foreach (var toggle in _toggles)
			{
				toggle.Value.ClearAllListeners();
				_togglePool.Put(toggle.Value.gameObject);
			}
			foreach (var toggle in _otherToggles)
			{
				toggle.ClearAllListeners();
				_togglePool.Put(toggle.gameObject);
			}

			_navigables.Clear();
			_toggles.Clear();
			_otherToggles.Clear();
			_rangeToggle = null;
			_meleeToggle = null;

			// All starts checked only when no class is excluded; the weapon flags are not
			// consulted for its initial value.
			AddAllToggle(_tab.ExcludeFilter.Count == 0);
			AddIncludeToSortToggle(_tab.IncludeToSort);

			// Toggles are added in enum order, which also sets the navigation order; None gets
			// none, and Weapon is split into separate melee and ranged toggles instead of an
			// ExcludeFilter entry.
			foreach (ItemClass value in Enum.GetValues(typeof(ItemClass)))
			{
				if (value == ItemClass.None)
					continue;

				if (value == ItemClass.Weapon)
				{
					AddWeaponClassToggle(_tab.IncludeMeleeWeapon, isMelee: true);
					AddWeaponClassToggle(_tab.IncludeRangeWeapon, isMelee: false);
				}
				else
				{
					AddToggle(value, !_tab.ExcludeFilter.Contains(value));
				}
			}

			RefreshNavigationTransitions();

			_changesWarning.gameObject.SetActive(false);

			_scrollRect.normalizedPosition = Vector2.up;
		}

		/// <summary>
		/// Builds a linear chain in which each entry links down to the next and up to the previous
		/// one. For example, with three entries the middle one gets both links and each end gets
		/// one. Old custom transitions are cleared first, so repeated calls do not stack links.
		/// </summary>
		public void RefreshNavigationTransitions()
		{
			for (var i = 0; i < _navigables.Count; i++)
			{
				_navigables[i].ClearCustomTransitions();

				if (i < _navigables.Count - 1)
				{
					_navigables[i].AddCustomTransition(Direction.Down, _navigables[i + 1]);
				}
				if (i > 0)
				{
					_navigables[i].AddCustomTransition(Direction.Up, _navigables[i - 1]);
				}
			}
		}

		private void Awake()
		{
			_backButton.OnClick += BackButtonOnClick;
			_editTabNameButton.OnClick += EditTabNameButtonOnClick;
			_inputFieldWrapper.OnEndEdit += InputFieldOnEndEdit;
		}

		private void OnDisable()
		{
			// Releases the tab when the screen closes; Configure supplies a tab again on the next
			// open.
			_tab = null;
		}

		private void ShowCaption()
		{
			if (string.IsNullOrEmpty(_tab.Name))
			{
				// An unnamed tab shows a default localized caption built from its one-based
				// position, e.g. index 0 uses ui.magnum.cargo1.
				_caption.text = FormatHelper.ColorFirstLetter(Localization.Get($"ui.magnum.cargo{_tabIndex + 1}"), Colors.White);
			}
			else
			{
				_caption.text = FormatHelper.ColorFirstLetter(_tab.Name, Colors.White);
			}
			Localization.ActualizeFontAndSize(_caption, TextContext.WindowCaption);
			_inputFieldWrapper.gameObject.SetActive(false);
			_caption.gameObject.SetActive(true);
			_editTabNameButton.gameObject.SetActive(true);
		}

		private void BackButtonOnClick(CommonButton obj, int clickCount)
		{
			UI.Back();
		}

		private void EditTabNameButtonOnClick(CommonButton obj, int clickCount)
		{
			_caption.gameObject.SetActive(false);
			_editTabNameButton.gameObject.SetActive(false);
			_inputFieldWrapper.gameObject.SetActive(true);
			if (string.IsNullOrEmpty(_tab.Name))
			{
				// Prefills the field with the default caption for an unnamed tab, so ending the
				// edit without changes stores that text as the name.
				_inputFieldWrapper.SetText(Localization.Get($"ui.magnum.cargo{_tabIndex + 1}"));
			}
			else
			{
				_inputFieldWrapper.SetText(_tab.Name);
			}
			_inputFieldWrapper.ActivateInputField();
			UI.Navigation.Select(_inputFieldWrapper);
		}

		private void InputFieldOnEndEdit(string val)
		{
			// Whatever string arrives is stored; an empty one makes ShowCaption fall back to the
			// default caption.
			_tab.Name = val;
			ShowCaption();
		}

		private void AddAllToggle(bool value)
		{
			var newToggle = _togglePool.Take().GetComponent<QToggle>();
			newToggle.name = "ToggleAll";
			newToggle.Initialize("ui.label.all", value);
			newToggle.transform.SetParent(_content, false);
			newToggle.transform.SetAsLastSibling();
			newToggle.OnToggleChanged += c => OnSettingAllChanged(c);
			var rectTransform = newToggle.transform as RectTransform;
			// Width is fixed at 200 units, while the height keeps its prefab value.
			rectTransform.sizeDelta = new Vector2(200f, rectTransform.sizeDelta.y);
			_navigables.Add(newToggle.Navigable);

			_otherToggles.Add(newToggle);
		}

		private void AddIncludeToSortToggle(bool value)
		{
			var newToggle = _togglePool.Take().GetComponent<QToggle>();
			newToggle.name = "ToggleIncludeToSort";
			newToggle.Initialize("ui.label.IncludeToSort", value);
			newToggle.transform.SetParent(_content, false);
			newToggle.transform.SetAsLastSibling();
			newToggle.OnToggleChanged += c => OnIncludeToSortToggleChanged(c);
			var rectTransform = newToggle.transform as RectTransform;
			rectTransform.sizeDelta = new Vector2(200f, rectTransform.sizeDelta.y);
			_navigables.Add(newToggle.Navigable);

			_otherToggles.Add(newToggle);
		}

		private void AddWeaponClassToggle(bool value, bool isMelee)
		{
			var newToggle = _togglePool.Take().GetComponent<QToggle>();
			newToggle.name = isMelee ? "ToggleMeleeWeapon" : "ToggleRangeWeapon";
			newToggle.Initialize(isMelee ? "ui.itemproduction.meleeweapons" : "ui.itemproduction.rangeweapons", value);
			newToggle.transform.SetParent(_content, false);
			newToggle.transform.SetAsLastSibling();
			newToggle.OnToggleChanged += a => OnWeaponToggleChanged(isMelee, a);
			var rectTransform = newToggle.transform as RectTransform;
			rectTransform.sizeDelta = new Vector2(200f, rectTransform.sizeDelta.y);
			_navigables.Add(newToggle.Navigable);

			_otherToggles.Add(newToggle);

			if (isMelee)
				_meleeToggle = newToggle;
			else
				_rangeToggle = newToggle;
		}

		private void AddToggle(ItemClass itemClass, bool value)
		{
			var newToggle = _togglePool.Take().GetComponent<QToggle>();
			newToggle.name = itemClass.ToString();
			newToggle.Initialize($"item.class.{itemClass}", value);
			newToggle.transform.SetParent(_content, false);
			newToggle.transform.SetAsLastSibling();
			newToggle.OnToggleChanged += a => OnSettingChanged(itemClass, a);
			var rectTransform = newToggle.transform as RectTransform;
			rectTransform.sizeDelta = new Vector2(200f, rectTransform.sizeDelta.y);
			_navigables.Add(newToggle.Navigable);

			_toggles.Add(itemClass, newToggle);
		}

		/// <summary>
		/// Checking All clears ExcludeFilter and sets both weapon flags. Unchecking it clears both
		/// weapon flags and fills ExcludeFilter with every ItemClass value, None and Weapon
		/// included. The other toggles are then updated through SetValueWithoutNotify, so their own
		/// handlers do not run and edit the tab a second time.
		/// </summary>
		private void OnSettingAllChanged(bool value)
		{
			if (value)
			{
				_tab.ExcludeFilter.Clear();
				_tab.IncludeMeleeWeapon = true;
				_tab.IncludeRangeWeapon = true;
			}
			else
			{
				_tab.ExcludeFilter.Clear();
				_tab.IncludeMeleeWeapon = false;
				_tab.IncludeRangeWeapon = false;
				
				foreach (ItemClass value2 in Enum.GetValues(typeof(ItemClass)))
				{
					_tab.ExcludeFilter.Add(value2);
				}
			}

			_meleeToggle.SetValueWithoutNotify(_tab.IncludeMeleeWeapon);
			_rangeToggle.SetValueWithoutNotify(_tab.IncludeRangeWeapon);

			foreach (var toggle in _toggles)
			{
				toggle.Value.SetValueWithoutNotify(!_tab.ExcludeFilter.Contains(toggle.Key));
			}

			_changesWarning.gameObject.SetActive(true);
		}

		private void OnIncludeToSortToggleChanged(bool value)
		{
			_tab.IncludeToSort = value;
			_changesWarning.gameObject.SetActive(true);
		}

		private void OnWeaponToggleChanged(bool isMelee, bool value)
		{
			if (isMelee)
				_tab.IncludeMeleeWeapon = value;
			else
				_tab.IncludeRangeWeapon = value;
			_changesWarning.gameObject.SetActive(true);
		}

		private void OnSettingChanged(ItemClass itemClass, bool value)
		{
			// Checking a class removes it from ExcludeFilter; when unchecking, the Contains check
			// keeps the class from being added twice.
			if (value)
			{
				_tab.ExcludeFilter.Remove(itemClass);
			}
			else if (!_tab.ExcludeFilter.Contains(itemClass))
			{
				_tab.ExcludeFilter.Add(itemClass);
			}
			
			_changesWarning.gameObject.SetActive(true);
		}
	}
}
