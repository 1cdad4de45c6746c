using System;
using System.Diagnostics;

namespace MELLAFEN
{
    /// <summary>
    /// Starts another program (for example a file browser showing the log) without waiting for it.
    /// A program that cannot be started is logged and ignored.
    /// </summary>
    public static class StartExternalProcess
    {
        public static void Start(string fileName, string arguments, string workingDirectory)
        {
            try
            {
                Process.Start(new ProcessStartInfo(fileName, arguments)
                {
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = false
                });
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"Failed to start {fileName} {arguments}: {e.Message}");
            }
        }
    }
}
