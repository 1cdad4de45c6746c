/*
 * Keeps one instantiated view per type and a stack of the views now showing, each tagged with a
 * group id; views that share the topmost id form one layer that Back closes together. Show pushes
 * a view under a fresh id, CmdChain.AttachToGroup merges a view into another view's group, and
 * Back pops the top group and may then show the fallback type recorded for it in _fallbackTable.
 * Whenever two or more views are showing, RefreshBackgroundSortingOrder places a background image
 * between the top group and the views below it. LoadViews must run before Get, Show or Chain, and
 * ResolveDependencies after it so the views receive their injected state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MELLAFEN
{
	public class UI : SingletonMonoBehaviour<UI>, IProcessable
	{
		/// <summary>
		/// Fluent helper: each method acts on the shared UI instance and returns the same chain.
		/// When Chain cannot find the type, _view is null.
		/// </summary>
		public class CmdChain<T> where T : MonoBehaviour
		{
			private readonly MonoBehaviour _view;
			private readonly MonoBehaviour _prevShowing;

			public CmdChain(MonoBehaviour view)
			{
				_view = view;
				// Captured at construction, before any Show in the chain pushes _view, so it is
				// the newest view of the group that was on top when Chain was called.
				_prevShowing = GetActiveViews().FirstOrDefault();
			}

			public CmdChain<T> Invoke(Action<T> configureCallback)
			{
				configureCallback?.Invoke(_view as T);
				return this;
			}

			public CmdChain<T> Back()
			{
				UI.Back();
				return this;
			}

			public CmdChain<T> AttachToGroup<TOtherView>()
			{
				return AttachToGroup(typeof(TOtherView));
			}

			/// <summary>
			/// Finds the first showing view of otherType and retags this view's stack entry with
			/// that group id, so one Back closes both. Any fallback recorded for otherType is
			/// copied to this view's type. If otherType is not showing, nothing changes.
			/// </summary>
			public CmdChain<T> AttachToGroup(Type otherType)
			{
				var fallbackType = Instance._fallbackTable.GetValueOrDefault(otherType);
				var otherGroupId = -1;
				var showingViews = Instance._showingViews;
				foreach (var showingView in showingViews)
				{
					if (showingView.View.GetType() == otherType)
					{
						otherGroupId = showingView.GroupId;
						break;
					}
				}

				if (otherGroupId != -1)
				{
					for (var i = 0; i < showingViews.Count; i++)
					{
						if (showingViews[i].View == _view)
						{
							// ShowingView is a struct and the list indexer returns a copy, so the
							// whole entry is replaced.
							showingViews[i] = new ShowingView
							{
								View = _view,
								GroupId = otherGroupId
							};
							Instance.RefreshBackgroundSortingOrder();
							break;
						}
					}

					if (fallbackType != null)
					{
						// Remove before Add replaces an existing entry; Add alone would throw on a
						// duplicate key.
						Instance._fallbackTable.Remove(_view.GetType());
						Instance._fallbackTable.Add(_view.GetType(), fallbackType);
					}
				}

				return this;
			}

			public CmdChain<T> HideAll(Type exceptType = null)
			{
				UI.HideAll(exceptType);
				return this;
			}

			/// <summary>
			/// Turning the object off and back on runs OnDisable and then OnEnable, so views that
			/// build their content on enable rebuild it.
			/// </summary>
			public CmdChain<T> ReEnable()
			{
				if (IsShowing<T>())
				{
					_view.gameObject.SetActive(false);
					_view.gameObject.SetActive(true);
				}

				return this;
			}

			public CmdChain<T> Show(bool warnAlreadyShowing = true)
			{
				// When nothing was showing at construction, prevType is null and Show records no
				// fallback.
				var prevType = _prevShowing != null ? _prevShowing.GetType() : null;
				UI.Show(_view.GetType(), prevType, warnAlreadyShowing);
				return this;
			}

			/// <summary>
			/// Sets or overwrites the fallback for this view's type. Show removes that entry before
			/// it adds its own, so in a chain this call has to come after Show to last.
			/// </summary>
			public CmdChain<T> Fallback<D>()
			{
				var type = typeof(D);
				if (!Instance._fallbackTable.TryAdd(this._view.GetType(), type))
				{
					Instance._fallbackTable[this._view.GetType()] = type;
				}

				return this;
			}

			public CmdChain<T> SetBackgroundColor(Color color)
			{
				Instance._background.color = color;
				return this;
			}

			public CmdChain<T> SetBackgroundOrder(int depth)
			{
				Instance.RefreshBackgroundSortingOrder(depth);
				return this;
			}

			/// <summary>
			/// Show always disables the handler, so this has to follow Show in a chain to take
			/// effect.
			/// </summary>
			public CmdChain<T> SetBackOnBackgroundClick(bool on = true)
			{
				Instance._clickOnBackgroundHandler.enabled = on;
				return this;
			}
		}

		/// <summary>
		/// Stack entry. GroupId comes from _showViewIdCounter, so it is unique for each Show until
		/// AttachToGroup shares it.
		/// </summary>
		private struct ShowingView
		{
			public object View;
			public int GroupId;
		}

		[SerializeField] private Canvas _canvas;
		[SerializeField] private RectTransform _screenRoot;
		[SerializeField] private CustomCursor _cursor;
		[SerializeField] private Canvas _cursorBlocker;
		[SerializeField] private DragController _dragController;
		[SerializeField] private GraphicRaycaster _raycaster;
		[SerializeField] private EventSystem _eventSystem;
		[SerializeField] private InterScreenFade _interScreenFade;
		[SerializeField] private Image _background;
		[SerializeField] private ClickOnBackgroundHandler _clickOnBackgroundHandler;
		[SerializeField] private UIPools _pools;
		[SerializeField] private UIStaff _staff;

		[InjectState] private readonly State _state;
		private readonly Navigation _navigation = new Navigation();

		/// <summary>
		/// Ordered oldest to newest; the last entry is the top view.
		/// </summary>
		private readonly List<ShowingView> _showingViews = new List<ShowingView>();
		private Type _defaultViewType;


		/// <summary>
		/// One instance per view type. Entries for singleton views survive ReleaseViews.
		/// </summary>
		private readonly Dictionary<Type, object> _instantiatedViews = new Dictionary<Type, object>();
		/// <summary>
		/// Maps a view type to the type that Back shows after closing that view.
		/// </summary>
		private readonly Dictionary<Type, Type> _fallbackTable = new Dictionary<Type, Type>();
		/// <summary>
		/// GetActiveViews returns this same list on every call and refills it each time.
		/// </summary>
		private readonly List<MonoBehaviour> _activeViewsCache = new List<MonoBehaviour>();
		private int _showViewIdCounter;

		public static CmdChain<T> Chain<T>() where T : MonoBehaviour
		{
			var type = typeof(T);
			if (!Instance._instantiatedViews.TryGetValue(type, out var obj))
			{
				Debug.LogError($"UI View of type {type} is not instantiated.");
				return new CmdChain<T>(null);
			}

			return new CmdChain<T>(obj as MonoBehaviour);
		}

		public static CustomCursor Cursor => Instance._cursor;
		public static Navigation Navigation => Instance._navigation;
		public static Type DefaultView => Instance._defaultViewType;
		public static DragController Drag => Instance._dragController;
		public static InterScreenFade Fade => Instance._interScreenFade;
		public static Canvas Canvas => Instance._canvas;
		public static RectTransform ScreenRoot => Instance._screenRoot;
		public static GraphicRaycaster Raycaster => Instance._raycaster;
		public static EventSystem EventSystem => Instance._eventSystem;
		public static UIPools Pools => Instance._pools;
		public static UIStaff Staff => Instance._staff;

		public static T Get<T>() where T : MonoBehaviour
		{
			if (Instance._instantiatedViews.TryGetValue(typeof(T), out var obj))
			{
				return (T) obj;
			}

			Debug.LogError($"UI View of type {typeof(T)} is not instantiated.");
			return null;
		}

		public static T Resolve<T>() where T : class
		{
			return Instance._state.Get<T>();
		}

		/// <summary>
		/// Walks from the top down, hiding and removing entries while their group id equals the
		/// topmost one. For groups [1,4,4] it removes both 4s and stops at 1. showingViewType ends
		/// as the oldest view of the removed group, and that view's fallback is shown unless it is
		/// already showing. The fallback's own fallback is passed along, so a chain of fallbacks
		/// keeps working.
		/// </summary>
		public static void Back(bool isBackButtonClicked = false)
		{
			Type showingViewType = null;
			var views = Instance._showingViews;
			var groupId = -1;
			for (var i = views.Count - 1; i >= 0; i--)
			{
				var view = views[i];
				if (groupId != -1 && view.GroupId != groupId)
					break;

				groupId = view.GroupId;
				showingViewType = view.View.GetType();
				(view.View as MonoBehaviour).gameObject.SetActive(false);
				views.RemoveAt(i);
			}

			Instance.RefreshBackgroundSortingOrder();
			Instance.RestoreLastViewFocus();

			if (showingViewType != null && Instance._fallbackTable.TryGetValue(showingViewType, out var fallbackType))
			{
				if (!IsShowing(fallbackType))
				{
					var prevType = Instance._fallbackTable.GetValueOrDefault(fallbackType);
					Show(fallbackType, prevType);
				}
			}

			// When the back button was clicked, every view still showing that implements
			// IUIFocusBackButtonHandler is asked to focus its back button.
			if (isBackButtonClicked)
			{
				foreach (var showingView in views)
				{
					if (showingView.View is IUIFocusBackButtonHandler focusHandler)
					{
						focusHandler.FocusBackButton();
					}
				}
			}
		}

		/// <summary>
		/// isDefaultView is read before HideAll runs. Clearing every fallback keeps hidden views
		/// from bringing others back, and the default view is shown only if it was not showing
		/// already.
		/// </summary>
		public static void BackToDefault()
		{
			var isDefaultView = IsShowing(Instance._defaultViewType);
			Instance._fallbackTable.Clear();
			HideAll(Instance._defaultViewType);

			if (!isDefaultView)
			{
				Show(Instance._defaultViewType);
			}
		}

		/// <summary>
		/// Gets the views of the topmost showing group.
		/// First element is the most recently shown one.
		/// </summary>
		/// <returns></returns>
		public static List<MonoBehaviour> GetActiveViews()
		{
			var result = Instance._activeViewsCache;
			result.Clear();

			var targetGroupId = -1;
			var showingViews = Instance._showingViews;
			for (var i = showingViews.Count - 1; i >= 0; i--)
			{
				var view = showingViews[i];
				if (targetGroupId != -1 && view.GroupId != targetGroupId)
					break;

				targetGroupId = view.GroupId;
				result.Add((view.View) as MonoBehaviour);
			}

			return result;
		}

		/// <summary>
		/// Logs and returns for an unknown type, or when the view is already showing. Otherwise it
		/// gives the view a fresh group, records the given fallback, pushes the view, restores its
		/// stored navigation position, and moves it to the last sibling so it draws above the
		/// others. It also resets the background colour, turns off close-on-background-click and
		/// pauses axis input.
		/// </summary>
		public static void Show(Type type, Type fallbackType = null, bool warnAlreadyShowing = true)
		{
			if (!Instance._instantiatedViews.TryGetValue(type, out var objView))
			{
				Debug.LogError($"UI View of type {type} is not instantiated.");
				return;
			}

			if (IsShowing(type))
			{
				if (warnAlreadyShowing)
				{
					Debug.LogError($"UI View of type {type} is already showing.");
				}

				return;
			}

			var groupId = ++Instance._showViewIdCounter;
			var view = objView as MonoBehaviour;
			// Removing first keeps a view shown without a fallback from keeping a stale one, and
			// it lets the Add below succeed without a key clash.
			Instance._fallbackTable.Remove(type);
			Instance._clickOnBackgroundHandler.enabled = false;
			if (fallbackType != null)
				Instance._fallbackTable.Add(type, fallbackType);
			Instance._showingViews.Add(new ShowingView
			{
				View = objView,
				GroupId = groupId
			});

			Navigation.RestorePosition(type);
			view.transform.SetAsLastSibling();
			view.gameObject.SetActive(true);
			Instance._background.color = Colors.ViewBackground;
			Instance.RefreshBackgroundSortingOrder();
			InputController.Instance.PauseAxisInput();
		}

		/// <summary>
		/// Unused exclusion arguments stay null and match no view type, because GetType never
		/// returns null.
		/// </summary>
		public static bool IsAnyShowing(Type exceptType = null, Type exceptType2 = null, Type exceptType3 = null,
			Type exceptType4 = null, Type exceptType5 = null, Type exceptType6 = null,
			Type exceptType7 = null)
		{
			foreach (var t in Instance._showingViews)
			{
				var type = t.View.GetType();
				if (type == exceptType) continue;
				if (type == exceptType2) continue;
				if (type == exceptType3) continue;
				if (type == exceptType4) continue;
				if (type == exceptType5) continue;
				if (type == exceptType6) continue;
				if (type == exceptType7) continue;
				var obj = t.View as MonoBehaviour;
				// A view still in the stack whose GameObject was deactivated elsewhere is not
				// counted.
				if (obj.gameObject.activeSelf)
				{
					return true;
				}
			}

			return false;
		}

		public static bool IsShowing<T>() where T : MonoBehaviour
		{
			return IsShowing(typeof(T));
		}

		private static bool IsShowing(Type showingType)
		{
			foreach (var showingView in Instance._showingViews)
			{
				if (showingView.View.GetType() == showingType)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Stores the navigation position of every other view and deactivates it, then rebuilds the
		/// stack with only the excepted view, which keeps its group id. Show refuses a type that is
		/// already showing, so at most one entry can match.
		/// </summary>
		public static void HideAll(Type exceptType = null)
		{
			var exceptView = default(ShowingView);
			var hasExcept = false;
			foreach (var showingView in Instance._showingViews)
			{
				if (showingView.View.GetType() == exceptType)
				{
					hasExcept = true;
					exceptView = showingView;
				}
				else
				{
					var view = showingView.View as MonoBehaviour;
					Navigation.StorePosition(showingView.View.GetType());
					view.gameObject.SetActive(false);
				}
			}

			Instance._showingViews.Clear();
			if (hasExcept)
			{
				Instance._showingViews.Add(exceptView);
			}
			else
			{
				Instance.RestoreLastViewFocus();
			}

			Instance.RefreshBackgroundSortingOrder();
		}

		public static void Hide<T>() where T : MonoBehaviour
		{
			var type = typeof(T);
			if (!Instance._instantiatedViews.TryGetValue(type, out var objView))
			{
				Debug.LogError($"UI View of type {type} is not instantiated.");
				return;
			}

			Instance.HideView(objView);
		}

		public static void Hide(Type viewType)
		{
			if (!Instance._instantiatedViews.TryGetValue(viewType, out var objView))
			{
				Debug.LogError($"UI View of type {viewType} is not instantiated.");
				return;
			}

			Instance.HideView(objView);
		}

		/// <summary>
		/// Releases the previous views, then loads a prefab for each UiViews entry whose mode is
		/// the requested one or None. A view named X with mode None loads from "UI/Global/X"; the
		/// others load from "UI/&lt;mode&gt;/X". A missing prefab throws before the singleton
		/// check. New views become the first sibling, behind existing ones. If several entries are
		/// marked default, the last one processed wins.
		/// </summary>
		public void LoadViews(GameLoopGroup mode)
		{
			ReleaseViews();
			foreach (var viewType in TypeCache.UiViews)
			{
				if (viewType.Value.Mode != mode && viewType.Value.Mode != GameLoopGroup.None)
				{
					continue;
				}

				var path = Path.Combine("UI", viewType.Value.Mode == GameLoopGroup.None ? "Global" : mode.ToString(),
					viewType.Key.Name);
				var prefab = CustomResources.Load(path);
				if (prefab == null)
				{
					throw new InvalidOperationException("UI View " + path + " are missing in Resources folder.");
				}

				if (viewType.Value.Singleton && _instantiatedViews.ContainsKey(viewType.Key))
				{
					continue;
				}

				var view = Instantiate(prefab, _screenRoot) as GameObject;
				view.name = viewType.Key.Name;
				view.transform.SetAsFirstSibling();
				_instantiatedViews[viewType.Key] = view.GetComponent(viewType.Key);
				if (viewType.Value.IsDefault)
				{
					_defaultViewType = viewType.Key;
				}
			}
		}

		/// <summary>
		/// Runs after LoadViews and injects state into every registered view, including singletons
		/// kept from earlier loads.
		/// </summary>
		public void ResolveDependencies()
		{
			foreach (var kv in _instantiatedViews)
			{
				_state.Resolve(kv.Value);
			}
		}

		/// <summary>
		/// With no view showing, input passes through untouched. Keyboard-and-mouse mode runs
		/// navigation hotkeys only, controller and keyboard-only modes run full navigation, and any
		/// other mode stops processing. Next the top view handles input if it implements
		/// IProcessable, and only then are the Menu, Back and tooltip keys checked.
		/// </summary>
		public void Process(out bool interruptProcessing)
		{
			if (_showingViews.Count == 0)
			{
				interruptProcessing = false;
				return;
			}

			var inputController = InputController.Instance;
			switch (inputController.Mode)
			{
				case InputController.InputMode.KeyboardAndMouse:
					_navigation.ExecuteHotkey(out interruptProcessing);
					break;
				case InputController.InputMode.Controller:
				case InputController.InputMode.KeyboardOnly:
					_navigation.Process(out interruptProcessing);
					break;
				default:
					interruptProcessing = true;
					break;
			}

			// Navigation may have closed views, so the count is checked again before reading the
			// last entry.
			if (interruptProcessing || _showingViews.Count == 0)
				return;

			var top = _showingViews[^1].View as IProcessable;
			top?.Process(out interruptProcessing);
			if (interruptProcessing)
				return;

			if (inputController.IsKeyDown("Menu", "UI"))
			{
				BackToDefault();
			}
			else if (inputController.IsKeyDown("Back", "UI"))
			{
				Back();
			}
			else switch (TooltipFactory.Instance.IsTooltipWithAdditHintActive)
			{
				// While the key is held the extended item tooltip is built; on release the normal
				// tooltip is restored.
				case true when inputController.IsKey("UI_TooltipMore", "UI"):
					TooltipFactory.Instance.BuildItemAdditionalTooltip();
					break;
				case true when inputController.IsKeyUp("UI_TooltipMore", "UI"):
					TooltipFactory.Instance.RestoreItemTooltip();
					break;
			}
		}

		/// <summary>
		/// Singleton views are deactivated and registered again under their runtime type; all other
		/// views are destroyed. Null entries are skipped, so they drop out of the registry. The
		/// showing stack, the default type and the background are reset.
		/// </summary>
		public void ReleaseViews()
		{
			var singletons = new List<object>();
			foreach (var view in _instantiatedViews)
			{
				if (view.Value == null)
					continue;

				var viewType = TypeCache.UiViews[view.Key];
				var mono = view.Value as MonoBehaviour;
				if (viewType.Singleton)
				{
					mono.gameObject.SetActive(false);
					singletons.Add(view.Value);
				}
				else
				{
					Destroy(mono.gameObject);
				}
			}

			_instantiatedViews.Clear();
			foreach (var s in singletons)
			{
				_instantiatedViews.Add(s.GetType(), s);
			}

			_showingViews.Clear();
			_defaultViewType = null;
			_background.gameObject.SetActive(false);
		}

		protected override void Awake()
		{
			base.Awake();

			_dragController.Initialize(_screenRoot, _raycaster);
			_navigation.Initialize();

			InputController.Instance.InputModeChanged += OnInputModeChanged;
			// Called once so the navigation and the cursor blocker match the input mode that is
			// active at startup.
			OnInputModeChanged(InputController.Instance.Mode);
			_clickOnBackgroundHandler.Clicked += ClickOnBackgroundHandlerOnClicked;
		}

		private void LateUpdate()
		{
			// Saving the top view's navigation position every frame lets RestoreLastViewFocus
			// return focus to it once the views above it close.
			var lastViewType = Instance._showingViews.Count > 0 ? Instance._showingViews[^1].View : null;
			if (lastViewType != null)
				Navigation.StorePosition(lastViewType.GetType());
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (InputController.Instance != null)
				InputController.Instance.InputModeChanged -= OnInputModeChanged;
			ReleaseViews();
		}

		private void OnInputModeChanged(InputController.InputMode obj)
		{
			_navigation.OnInputModeChanged(obj);
			_cursorBlocker.enabled = !(obj == InputController.InputMode.KeyboardAndMouse);
		}

		/// <summary>
		/// Removes only the newest stack entry for this view. Unlike Back, it leaves the rest of
		/// the view's group showing and shows no fallback.
		/// </summary>
		private void HideView(object view)
		{
			var mono = view as MonoBehaviour;
			if (!IsShowing(view.GetType()))
				return;

			var views = Instance._showingViews;
			for (var i = views.Count - 1; i >= 0; i--)
			{
				if (views[i].View == view)
				{
					views.RemoveAt(i);
					break;
				}
			}

			Navigation.StorePosition(view.GetType());
			mono.gameObject.SetActive(false);
			RefreshBackgroundSortingOrder();
			RestoreLastViewFocus();
		}

		private void RestoreLastViewFocus()
		{
			var lastViewType = _showingViews.Count > 0 ? _showingViews[^1].View : null;
			if (lastViewType != null)
				Navigation.RestorePosition(lastViewType.GetType());
		}

		private void ClickOnBackgroundHandlerOnClicked()
		{
			if (Drag.IsDragging)
				return;

			Back();
		}

		/// <summary>
		/// With fewer than two views showing, the background is hidden. Otherwise the walk goes
		/// down from the top; with depth 0 it stops at the first change of group, leaving
		/// aboveViewType on the oldest view of the top group. A negative depth passes that many
		/// group changes first: with groups [2,3,5] and depth -1 it stops below the group-3 view.
		/// </summary>
		private void RefreshBackgroundSortingOrder(int depth = 0)
		{
			if (_showingViews.Count <= 1)
			{
				_background.gameObject.SetActive(false);
				return;
			}

			object aboveViewType = null;
			var views = Instance._showingViews;
			var groupId = int.MaxValue;
			var hasTransition = false;
			for (var i = views.Count - 1; i >= 0; i--)
			{
				var view = views[i];
				if (groupId != int.MaxValue && view.GroupId != groupId)
				{
					if (depth == 0)
					{
						hasTransition = true;
						break;
					}

					depth++;
				}

				groupId = view.GroupId;
				aboveViewType = view.View;
			}

			_background.gameObject.SetActive(hasTransition);
			if (!hasTransition)
				return;

			// Re-adding siblings in stack order puts the background just below aboveViewType. For
			// groups [3,5,5] the order becomes entry 0, background, entry 1, entry 2.
			foreach (var showingView in Instance._showingViews)
			{
				var view = showingView.View as MonoBehaviour;
				if (showingView.View == aboveViewType)
				{
					_background.transform.SetAsLastSibling();
				}

				view.transform.SetAsLastSibling();
			}
		}
	}
}
