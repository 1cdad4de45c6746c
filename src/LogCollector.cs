using System.IO;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Where the player's log files are kept: the log of this run, and the one of the run before
    /// (the engine moves it aside at start), both in the persistent data folder.
    /// </summary>
    public static class LogCollector
    {
        public static string GetLogPath(bool previous = false)
        {
            return Path.Combine(Application.persistentDataPath, previous ? "Player-prev.log" : "Player.log");
        }
    }
}
