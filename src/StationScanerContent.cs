/*
 * Fills in the station scanner panel from three flags: exits, enemies and items. It writes a
 * localized line with the active count out of 3 and shows either the active or the inactive object
 * of each pair. The three flags are counted and displayed in the same way.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class StationScanerContent : MonoBehaviour
    {
        public void Initialize(bool allowExits, bool allowEnemies, bool allowItems)
        {
            var systemsActive = 0;
            
            if (allowExits)
                systemsActive++;
            if (allowEnemies)
                systemsActive++;
            if (allowItems)
                systemsActive++;
            
            // Exits and items allowed with enemies disallowed gives "2/3" as the format argument.
            _activeSystemsText.text = FormatHelper.SafeFormat(Localization.Get("ui.mapobject.stationscaner.systems"), string.Format("{0}/3", systemsActive));
            Localization.ActualizeFontAndSize(_activeSystemsText);

            // Each pair is set in opposite states, so exactly one of the two objects is active for
            // each system.
            _activeExit.SetActive(allowExits);
            _inactiveExit.SetActive(!allowExits);
            
            _activeEnemies.SetActive(allowEnemies);
            _inactiveEnemies.SetActive(!allowEnemies);
            
            _activeItems.SetActive(allowItems);
            _inactiveItems.SetActive(!allowItems);
        }

        [SerializeField]
        private TextMeshProUGUI _activeSystemsText;
        
        [SerializeField]
        private GameObject _activeExit;
        
        [SerializeField]
        private GameObject _inactiveExit;
        
        [SerializeField]
        private GameObject _activeEnemies;
        
        [SerializeField]
        private GameObject _inactiveEnemies;
        
        [SerializeField]
        private GameObject _activeItems;
        
        [SerializeField]
        private GameObject _inactiveItems;
    }
}
