/*
 * Holds scene references to the editor's panels, screens and windows, which are assigned in the
 * inspector. Each one is exposed through a read-only property, so other code can reach it through
 * the singleton instance instead of searching the scene.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class GameEditorUI : SingletonMonoBehaviour<GameEditorUI>
    {
        /// <summary>
        /// Nothing here assigns these fields, so a slot left empty in the inspector makes its
        /// property return null.
        /// </summary>
        [SerializeField] private ToolsPanel _toolsPanel;
        [SerializeField] private GameControlPanel _gameControlPanel;
        [SerializeField] private GameEditorStartScreen gameEditorStartScreen;
        [SerializeField] private PresetsGridScreen _presetsGridScreen;
        [SerializeField] private WorldListScreen _worldListScreen;
        [SerializeField] private WorldStructureEditorScreen _worldStructureEditorScreen;
        [SerializeField] private MapObjectInspectorPanel _mapObjectInspectorPanel;
        [SerializeField] private MapPresetEditorScreen _mapPresetEditorScreen;
        [SerializeField] private MapPlanEditorScreen _mapPlanEditorScreen;
        [SerializeField] private CreatePresetWindow _createPresetWindow;
        [SerializeField] private DuplicatePresetWindow _duplicatePresetWindow;
        public ToolsPanel ToolsPanel => _toolsPanel;
        public GameControlPanel GameControlPanel => _gameControlPanel;
        public GameEditorStartScreen GameEditorStartScreen => gameEditorStartScreen;
        public MapObjectInspectorPanel MapObjectInspectorPanel => _mapObjectInspectorPanel;
        public PresetsGridScreen PresetsGridScreen => _presetsGridScreen;
        public WorldListScreen WorldListScreen => _worldListScreen;
        public WorldStructureEditorScreen WorldStructureEditorScreen => _worldStructureEditorScreen;        
        public MapPresetEditorScreen MapPresetEditorScreen => _mapPresetEditorScreen;
        
        public MapPlanEditorScreen MapPlanEditorScreen => _mapPlanEditorScreen;

        /// <summary>
        /// The preset creation and duplication windows are exposed like the screens, with no
        /// setters, so callers can use them but not replace them.
        /// </summary>
        public CreatePresetWindow CreatePresetWindow => _createPresetWindow; 
        public DuplicatePresetWindow DuplicatePresetWindow => _duplicatePresetWindow;
    }
}
