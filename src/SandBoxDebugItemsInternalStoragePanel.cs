/*
 * Writes one text row showing an item id and its count in brackets, such as (x3) for a count of 3.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class SandBoxDebugItemsInternalStoragePanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;

        public void Initialize(string itemId, int count)
        {
            _text.text = string.Format("<color=#FFFEC1>{0}</color> (<color=#ffffff>x{1}</color>)", itemId, count);
        }
    }
}
