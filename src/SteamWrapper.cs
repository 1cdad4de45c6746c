// Stands in for the store service: it answers unpaid and opens no page.
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// The store link. No store runs here: the supporter pack is not owned unless a test sets
    /// SUPPORTER_PACK_AVAILABLE itself, and opening the store page only logs.
    /// </summary>
    public class SteamWrapper : SingletonMonoBehaviour<SteamWrapper>
    {
        public static bool SUPPORTER_PACK_AVAILABLE;

        public void OpenFullVersionInSteam()
        {
            Debug.Log("No store is running: the full version page is not opened.");
        }
    }
}
