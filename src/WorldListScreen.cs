/*
 * Lists world presets from two descriptor collections, operations and stations, as selectable
 * panels and opens the chosen one in the world structure editor. Show hides the game control panel
 * and rebuilds the list; Hide restores the panel. Selection arrives through PresetSelected from
 * panel clicks, and a double click opens the world immediately.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class WorldListScreen : MonoBehaviour, IWorldPanelSelectedListener
	{
		[SerializeField]
		private DescriptorsCollection _operations;

		[SerializeField]
		private DescriptorsCollection _stations;
		
		[SerializeField] 
		private Button _openButton;
		
		[SerializeField] 
		private Button _closeButton;

		[SerializeField] 
		private Transform _operationsParent;
		
		[SerializeField] 
		private Transform _stationsParent;
		
		[SerializeField] 
		private WorldPanel _worldPanelPrefab;
		
		private readonly List<WorldPanel> _panels = new List<WorldPanel>();

		private WorldPanel _selectedIcon;

		public void Show()
		{
			SingletonMonoBehaviour<GameEditorUI>.Instance.GameControlPanel.gameObject.SetActive(false);
			
			gameObject.SetActive(true);
			
			RefreshPanels();
		}

		public void Hide()
		{
			SingletonMonoBehaviour<GameEditorUI>.Instance.GameControlPanel.gameObject.SetActive(true);
			
			gameObject.SetActive(false);
		}

		private void Awake()
		{
			_openButton.onClick.AddListener(OnOpenButtonClicked);
			_closeButton.onClick.AddListener(OnCloseButtonClicked);
		}

		private void RefreshPanels()
		{
			// Each rebuild destroys the old panels. The selection is then cleared, since it may
			// point to a destroyed panel.
			foreach (var worldPanel in _panels)
			{
				Destroy(worldPanel.gameObject);
			}

			_panels.Clear();
			
			_selectedIcon = null;
			
			foreach (var worldDesc in _operations.Descriptors)
			{
				var panel = Instantiate(_worldPanelPrefab).GetComponent<WorldPanel>();
				
				panel.transform.SetParent(_operationsParent, worldPositionStays: false);
				
				// Each panel is captioned and keyed by the descriptor's ID in its own collection.
				_operations.TryGetId(worldDesc, out var worldId);
				
				panel.Initialize(worldId, this);

				_panels.Add(panel);
			}
			
			foreach (var worldDesc in _stations.Descriptors)
			{
				var panel = Instantiate(_worldPanelPrefab).GetComponent<WorldPanel>();
				
				panel.transform.SetParent(_stationsParent, worldPositionStays: false);

				_stations.TryGetId(worldDesc, out var worldId);
				
				panel.Initialize(worldId, this);

				_panels.Add(panel);
			}

			PresetScreenshotMaker.RefreshThumbnails = true;
		}

		private void OnOpenButtonClicked()
		{
			// Nothing happens until a panel has been selected.
			if (_selectedIcon == null)
			{
				return;
			}

			Hide();

			// An ID found in stations opens with the stations collection. Any other ID opens with
			// operations, so an ID present in both collections opens as a station.
			if (_stations.TryGetDescriptor(_selectedIcon.WorldId, out var desc))
			{
				SingletonMonoBehaviour<GameEditorUI>.Instance.WorldStructureEditorScreen
					.Show(_stations, _selectedIcon.WorldId);	
			}
			else
			{
				SingletonMonoBehaviour<GameEditorUI>.Instance.WorldStructureEditorScreen
					.Show(_operations, _selectedIcon.WorldId);	
			}
		}

		private void OnCloseButtonClicked()
		{
			SingletonMonoBehaviour<GameEditorUI>.Instance.GameEditorStartScreen.Show();
			
			Hide();
		}

		/// <summary>
		/// Highlights only the selected panel and clears all the others. doubleClicked comes from a
		/// click count of exactly 2.
		/// </summary>
		public void PresetSelected(WorldPanel selected, bool doubleClicked)
		{
			_selectedIcon = selected;

			foreach (var panel in _panels)
			{
				if (panel != selected)
				{
					panel.Diselect();
				}
			}
			
			selected.Select();
			
			if (doubleClicked)
			{
				OnOpenButtonClicked();
			}
		}
	}
}
