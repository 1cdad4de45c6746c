/*
 * Fills a fixed pool of fast-access panels with the departments of one module that may appear
 * there. Every panel is hidden first. Then each department that belongs to the module, is active,
 * is marked for fast access and whose record is enabled takes the next panel in order. The whole
 * group hides itself when no department qualifies.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class MagnumPerkFastAccessGroup : MonoBehaviour
    {
        [SerializeField] private MagnumPerkFastAccessPanel[] _panels;

        public void Initialize(MagnumProgression magnumSpaceship, string moduleId)
        {
            // Hiding every panel first means panels left over from a previous call with more
            // departments do not stay visible.
            foreach (var panel in _panels)
            {
                panel.gameObject.SetActive(false);
            }

            var count = 0;
            foreach (var magnumDepartment in magnumSpaceship.Departments)
            {
                if (magnumDepartment.Record.ModuleId != moduleId || !magnumDepartment.IsActiveDepartment() || !magnumDepartment.AddToFastAccess || !magnumDepartment.Record.Enabled)
                {
                    continue;
                }

                // _panels must hold at least as many panels as qualifying departments; reading
                // past the end of the array throws IndexOutOfRangeException.
                var panel = _panels[count++];
                panel.gameObject.SetActive(true);
                panel.Initialize(magnumDepartment, magnumSpaceship.IsPerkPurchased(magnumDepartment.Record.Id));
            }

            gameObject.SetActive(count > 0);
        }
    }
}
