/*
 * A clickable folder entry that stores its label and full path and passes each click on to a
 * listener, marking whether it was a double-click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public interface IFolderSelectedListener
    {
        public void FolderSelected(FolderIcon icon, bool doubleClick);
    }
    
    public class FolderIcon : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Text _folderLabel;
        
        private IFolderSelectedListener _listener;
        
        public string FullPathName { get; private set; }
        public string FolderName { get; private set; }
        
        /// <summary>
        /// Path and name are joined with a backslash, and an empty or null path gives the bare
        /// name. For example, path "A\B" with name "C" gives "A\B\C".
        /// </summary>
        public void Initialize(string path, string folderName, IFolderSelectedListener listener)
        {
            FullPathName = string.IsNullOrEmpty(path) ? folderName : path + "\\" + folderName;
            FolderName = folderName;
            _listener = listener;
            _folderLabel.text = FolderName;
        }
        
        /// <summary>
        /// Clicks are ignored until Initialize has supplied a listener. Only a click count of
        /// exactly 2 counts as a double-click, so a third fast click is reported as a single click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_listener == null)
            {
                return;
            }
            _listener.FolderSelected(this, eventData.clickCount == 2);
        }
    }
}
