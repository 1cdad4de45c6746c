// The start of the stand-in bug-report receiver: it listens, prints its address and folder, and stores what it gets until Enter or the end of input.
using System;
using System.IO;

namespace BugReports
{
    public static class Program
    {
        /// <summary>Takes the folder for the reports as its argument (by default BugReports in the working directory).</summary>
        public static int Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "BugReports");
            var server = new BugReportServer();
            string url = server.Start(folder);
            Console.WriteLine($"Receiving bug reports at {url}");
            Console.WriteLine($"Storing them in {folder}");
            Console.WriteLine($"Point the game at it: HTTP_PROXY={url} dotnet run --project host");
            Console.WriteLine("Enter stops it.");
            Console.ReadLine();
            server.Stop();
            Console.WriteLine($"{server.ReceivedCount} report(s) received.");
            return 0;
        }
    }
}
