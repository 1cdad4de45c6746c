using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Shows what the editor stores for the selected map object, light or trigger: its name,
    /// unique id, cell and pixel offset. Hidden while nothing is selected.
    /// </summary>
    public class MapObjectInspectorPanel : MonoBehaviour
    {
        [SerializeField] private Text _caption;
        [SerializeField] private Text _details;

        [Inject(false)] private readonly MapMetadata _mapMetadata;

        public void Show(ObstacleEditorView view)
        {
            var uniqueId = view.UniqueId;
            MapObjectMetadata metadata = _mapMetadata.GetObjMetadata(uniqueId);
            metadata ??= _mapMetadata.GetLightMetadata(uniqueId);
            metadata ??= _mapMetadata.GetTriggerMetadata(uniqueId);

            _caption.text = $"{view.ObjName} #{uniqueId}";
            _details.text = metadata == null
                ? $"Cell: {view.pos.X}, {view.pos.Y}"
                : $"Cell: {metadata.Pos.X}, {metadata.Pos.Y}\nOffset: {metadata.Offset.X}, {metadata.Offset.Y}";
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
