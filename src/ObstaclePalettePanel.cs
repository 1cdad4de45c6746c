/*
 * Fills a dropdown from the fixed directory list and rebuilds the icons whenever the dropdown
 * value changes. RefreshIcons destroys the previous icons, walks every map object of the
 * MapObstacleFactory and sorts each one with GetDirectory. It instantiates icons only for the
 * objects that match the selected directory. Each icon has this panel as its listener, so clicks
 * come back through ObjectSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Lists the map objects of one directory at a time; a click raises OnObjectSelected with the
    /// object id. The directory tells the editor how to paint and select: "Doors", "Fences",
    /// "Lights" and "Triggers" are recognised by their components, anything else is "Objects".
    /// </summary>
    public class ObstaclePalettePanel : MonoBehaviour, IObstaclePaletteIconListener
    {
        /// <summary>
        /// Order matters: Initialize builds the dropdown options in this order, and
        /// CurrentDirectory indexes this array with the dropdown value, so index 0 is "Objects".
        /// </summary>
        private static readonly string[] Directories = { "Objects", "Doors", "Fences", "Lights", "Triggers" };

        [SerializeField] private Dropdown _directoryDropdown;
        [SerializeField] private ObstaclePaletteIcon _iconPrefab;
        [SerializeField] private Transform _iconsParent;

        private readonly List<ObstaclePaletteIcon> _icons = new List<ObstaclePaletteIcon>();

        public event Action<string> OnObjectSelected = a => { };

        public string CurrentDirectory => Directories[_directoryDropdown.value];

        public void Initialize()
        {
            _directoryDropdown.ClearOptions();
            var options = new List<Dropdown.OptionData>();
            foreach (var directory in Directories)
            {
                options.Add(new Dropdown.OptionData(directory));
            }
            _directoryDropdown.AddOptions(options);
            // The value is set before the listener is attached, and RefreshIcons is then called
            // directly, so the first list is filled exactly once.
            _directoryDropdown.value = 0;
            _directoryDropdown.onValueChanged.AddListener(_ => RefreshIcons());
            RefreshIcons();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ObjectSelected(ObstaclePaletteIcon icon, string id)
        {
            OnObjectSelected(id);
        }

        private void RefreshIcons()
        {
            foreach (var icon in _icons)
            {
                Destroy(icon.gameObject);
            }
            _icons.Clear();

            var factory = SingletonMonoBehaviour<MapObstacleFactory>.Instance;
            foreach (var mapObstacle in factory.GetAllMapObjects(out _))
            {
                if (GetDirectory(mapObstacle) != CurrentDirectory)
                {
                    continue;
                }
                var icon = Instantiate(_iconPrefab, _iconsParent, false);
                // Every icon paints with TileBrushMode.Object, whatever its directory. The
                // directory only decides which list shows the icon.
                icon.Initialize(factory.GetObstacleId(mapObstacle), this, mapObstacle, TileBrushMode.Object);
                _icons.Add(icon);
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins. An object with both a Door and a
        /// Light2D in its hierarchy is listed only under "Doors". GetComponentInChildren also
        /// searches the object itself.
        /// </summary>
        private static string GetDirectory(MapObstacle mapObstacle)
        {
            if (mapObstacle.GetComponentInChildren<Door>() != null)
            {
                return "Doors";
            }
            if (mapObstacle.GetComponentInChildren<FenceObstacle>() != null)
            {
                return "Fences";
            }
            if (mapObstacle.GetComponentInChildren<Light2D>() != null)
            {
                return "Lights";
            }
            if (mapObstacle.GetComponentInChildren<TriggerCell>() != null)
            {
                return "Triggers";
            }
            return "Objects";
        }
    }
}
