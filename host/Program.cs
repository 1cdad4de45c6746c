using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MELLAFEN.Host
{
    /// <summary>
    /// Starts the game headless: builds the scene, runs frames and reads one command a line from
    /// standard input until Application.Quit, `quit` or the end of input.
    /// </summary>
    public static class Program
    {
        public const int BootFrames = 10;

        public static int Main(string[] args)
        {
            HostScene.Build(args.Contains("editor"));
            HostConsole.RunFrames(BootFrames);

            string line;
            while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (!HostConsole.Execute(line, Console.Out))
                {
                    break;
                }
            }

            return 0;
        }
    }
}
