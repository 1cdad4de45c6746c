/*
 * Drives the bug-report screen end to end and checks what reaches a local receiver. Each test
 * boots to the main menu, scripts clicks and typing through Game.Run, and confirms the send
 * dialog. ReadReport then splits the captured multipart request into three parts: the headers, the
 * HTML text before the archive, and the zip archive. The constructor sends every web request
 * through the receiver by making it the default proxy. Dispose puts the old proxy back and stops
 * the receiver, so the process-wide proxy is left as it was found.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using BugReports;
using MELLAFEN;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    /// <summary>
    /// The bug report goes through the HTTP proxy setting to a local receiver; the address the code
    /// names stays as it is.
    /// </summary>
    public class BugReportTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new GUID-named folder, so the request_1 files of one test
        /// never mix with another's.
        /// </summary>
        private readonly string _received = Path.Combine(Path.GetTempPath(), "mellafen-reports", Guid.NewGuid().ToString("N"));
        private readonly BugReportServer _server = new BugReportServer();
        /// <summary>
        /// Captured before the constructor replaces the default proxy, so Dispose can restore it.
        /// </summary>
        private readonly IWebProxy _proxyBefore = WebRequest.DefaultWebProxy;

        public BugReportTests()
        {
            // Start returns the receiver's address to use as proxy; the request keeps its own
            // target URL, which the headers assertion checks.
            WebRequest.DefaultWebProxy = new WebProxy(_server.Start(_received));
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxyBefore;
            _server.Stop();
        }

        [Fact]
        public void ReportFromTheMainMenuReachesTheReceiverWithTheSavesAndTheLog()
        {
            Game.BootToMainMenu();
            SingletonMonoBehaviour<FileManager>.Instance.SaveFile("slot_0_session.dat", "session");
            // This name does not follow the slot save naming, and the zip assertion below shows it
            // is not attached.
            SingletonMonoBehaviour<FileManager>.Instance.SaveFile("settings.dat", "not a save");

            Game.Run("click BugReport", "click Description", "type Door does not open", "click Send");
            // Send only opens a confirmation; nothing is posted until _yesButton is clicked.
            Assert.Contains("[ConfirmDialogWindow]", Game.Screen());
            Game.Run("click _yesButton", "frames 2");

            string screen = Game.Screen();
            Assert.Contains("Report sent. Thank you!", screen);
            var (headers, text, zip) = ReadReport(1);
            Assert.StartsWith("POST http://reports.example/send_report.php", headers);
            Assert.Contains("<h2>Door does not open</h2>", text);
            // A first run has no previous log: it is listed but not attached.
            Assert.Contains("Player.log<br>Player-prev.log<br>", text);
            // Names are sorted so the check does not depend on the order of entries in the
            // archive.
            Assert.Equal(new[] { "Player.log", "slot_0_session.dat" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            Assert.Contains("Send BugReport.", Entry(zip, "Player.log"));
            Assert.Equal("session", Entry(zip, "slot_0_session.dat"));

            Game.Run("click Back", "frames 2");
            Assert.Contains("[MainMenuScreen]", Game.Screen());
            Assert.DoesNotContain("[BugReportScreen]", Game.Screen());
        }

        [Fact]
        public void EmptyTextCannotBeSentAndTextWithoutAllowedCharactersSendsThePlaceholder()
        {
            Game.BootToMainMenu();
            // With no text typed, Send does not open the confirmation dialog.
            Game.Run("click BugReport", "click Send");
            Assert.DoesNotContain("[ConfirmDialogWindow]", Game.Screen());

            // None of the typed characters is allowed, so the heading carries the fixed
            // placeholder instead of an empty title.
            Game.Run("click Description", "type <>!?", "click Send", "click _yesButton", "frames 2");
            var (_, text, _) = ReadReport(1);
            Assert.Contains("<h2>пустой репорт</h2>", text);
        }

        [Fact]
        public void TextSubmittedWithReturnIsKeptAndSent()
        {
            Game.BootToMainMenu();
            // Return submits the field before Send, and the text must still be the one sent.
            Game.Run("click BugReport", "click Description", "type Door does not open", "key Return", "frames 2",
                "click Send", "click _yesButton", "frames 2");

            var (_, text, _) = ReadReport(1);
            Assert.Contains("<h2>Door does not open</h2>", text);
        }

        [Fact]
        public void CrashDumpsMarkTheReportAndKeepTheirFolderAndReportSavesAreDeletedAfterSending()
        {
            Game.BootToMainMenu();
            // A folder in the engine's crash report folder makes the report count as a crash.
            string crash = Path.Combine(UnityEngine.Windows.CrashReporting.crashReportFolder, "crash_1");
            Directory.CreateDirectory(crash);
            File.WriteAllText(Path.Combine(crash, "error.log"), "dump");
            SingletonMonoBehaviour<FileManager>.Instance.SaveFile("report_1.dat", "report save");

            Game.Run("click BugReport", "click Description", "type it crashed", "click Send", "click _yesButton", "frames 2");

            var (_, text, zip) = ReadReport(1);
            Assert.Contains("<h2>[Crash!!!] it crashed</h2>", text);
            // The dump keeps its subfolder path inside the archive.
            Assert.Equal("dump", Entry(zip, Path.Combine("crash_1", "error.log")));
            Assert.Equal("report save", Entry(zip, "report_1.dat"));
            // After a successful send, no report_*.dat save is left.
            Assert.Empty(SingletonMonoBehaviour<FileManager>.Instance.GetFiles("report_*.dat"));
        }

        [Fact]
        public void PreviousRunsLogIsAttachedToo()
        {
            Game.BootToMainMenu();
            Debug.Log("line of the first run");
            // A new run in the same folder: the engine keeps the first run's log as Player-prev.log.
            Application.persistentDataPath = Application.persistentDataPath;
            Game.Run("click BugReport", "click Description", "type second run", "click Send", "click _yesButton", "frames 2");

            var (_, _, zip) = ReadReport(1);
            Assert.Contains("line of the first run", Entry(zip, "Player-prev.log"));
            // Each log holds only the lines of its own run.
            Assert.DoesNotContain("line of the first run", Entry(zip, "Player.log"));
        }

        [Fact]
        public void UnreachableServerShowsTheFailureWithTheLogPath()
        {
            Game.BootToMainMenu();
            // The proxy still points at the stopped receiver, so the send fails.
            _server.Stop();

            Game.Run("click BugReport", "click Description", "type no network", "click Send", "click _yesButton", "frames 2");

            string screen = Game.Screen();
            Assert.Contains("Sending failed. The log is at " + LogCollector.GetLogPath() + ".", screen);
            Assert.DoesNotContain("Report sent", screen);
            Assert.False(UI.Get<BugReportScreen>().IsSendingReport);
            // The copy of the log made for the archive is removed on failure too.
            Assert.False(File.Exists("Player.log"));
        }

        private (string Headers, string Text, ZipArchive Zip) ReadReport(int n)
        {
            // n is the expected total number of requests, so ReadReport(1) also asserts that
            // exactly one report was sent.
            Assert.Equal(n, _server.ReceivedCount);
            string headers = File.ReadAllText(Path.Combine(_received, $"request_{n}.headers.txt"));
            byte[] body = File.ReadAllBytes(Path.Combine(_received, $"request_{n}.body"));
            // Takes the multipart boundary from the headers, up to the line end; boundary=abc
            // followed by CRLF gives abc.
            string boundary = headers.Split("boundary=")[1].Split("\r\n")[0];
            // Latin-1 maps each byte to one char, so string indexes equal byte offsets into body.
            string latin = Encoding.Latin1.GetString(body);
            // The zip local file header signature marks where the archive begins; everything
            // before it is the text part.
            int zipStart = latin.IndexOf("PK\u0003\u0004", StringComparison.Ordinal);
            // Searching from the end finds the final CRLF and closing delimiter, which ends the
            // archive bytes.
            int zipEnd = latin.LastIndexOf("\r\n--" + boundary + "--", StringComparison.Ordinal);
            // The text is decoded as UTF-8 so that non-Latin placeholder text compares correctly.
            string text = Encoding.UTF8.GetString(body, 0, zipStart);
            // The archive reads a window of body: zipStart 500 and zipEnd 1700 give 1200 bytes.
            return (headers, text, new ZipArchive(new MemoryStream(body, zipStart, zipEnd - zipStart)));
        }

        private static string Entry(ZipArchive zip, string name)
        {
            // GetEntry returns null for a missing name, so a missing attachment makes the test
            // throw here.
            using (var reader = new StreamReader(zip.GetEntry(name).Open()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
