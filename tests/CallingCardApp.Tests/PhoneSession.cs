using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace CallingCardApp.Tests
{
    /// <summary>
    /// Runs the phone as a separate process with a store of its own, types the lines on standard
    /// input and gives back what it printed.
    /// </summary>
    public sealed class PhoneSession
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));

        public string Run(string[] args, params string[] lines)
        {
            using (Process phone = _Start(args, lines))
            {
                phone.StandardInput.Close();
                string output = phone.StandardOutput.ReadToEnd();
                phone.WaitForExit();
                Assert.True(phone.ExitCode == 0, output + phone.StandardError.ReadToEnd());
                return output;
            }
        }

        /// <summary>
        /// Types the lines and, while the phone still runs, waits up to ten seconds for the app's
        /// cards file to hold the text; then ends the phone without closing the app.
        /// </summary>
        public bool StoresWhileRunning(string text, params string[] lines)
        {
            using (Process phone = _Start(new string[0], lines))
            {
                Stopwatch clock = Stopwatch.StartNew();
                bool stored = false;
                while (!stored && clock.ElapsedMilliseconds < 10000)
                {
                    System.Threading.Thread.Sleep(100);
                    string[] files = Directory.Exists(Home) ? Directory.GetFiles(Home, "CardsFile.dat", SearchOption.AllDirectories) : new string[0];
                    stored = files.Length == 1 && File.ReadAllText(files[0]).Contains(text);
                }
                phone.Kill();
                return stored;
            }
        }

        private Process _Start(string[] args, string[] lines)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            args.ToList().ForEach(start.ArgumentList.Add);
            start.Environment["XDG_DATA_HOME"] = Home;
            start.Environment["DOTNET_SYSTEM_GLOBALIZATION_INVARIANT"] = "1";
            Process phone = Process.Start(start);
            phone.StandardInput.Write(string.Join("\n", lines) + "\n");
            phone.StandardInput.Flush();
            return phone;
        }

        public string Run(params string[] lines)
        {
            return Run(new string[0], lines);
        }

        /// <summary>
        /// Runs the phone once to make its store, then writes the app's files as the app writes
        /// them: the cards file with the sample cards, and the settings file (key TAB type TAB
        /// value lines). An entry is "Name|number"; the favourites are padded to ten slots.
        /// </summary>
        public PhoneSession Seed(string[] recents, string[] faves, string number, params string[] settings)
        {
            string store = _Store();
            string[] slots = faves.Concat(Enumerable.Repeat("|", 10 - faves.Length)).ToArray();
            string[] lines = new[] { "$Recents$", recents.Length.ToString() }
                .Concat(recents.SelectMany(r => r.Split('|')))
                .Concat(new[] { "$Faves$", "10" }).Concat(slots.SelectMany(f => f.Split('|')))
                .Concat(new[] { "$NumberChosen$", number, "$Cards$", "Name,Pattern,AccessNumber,Pin,DestFindRep" })
                .Concat(new[] { "Sample 1|[a],,,[p],,,[n]|1-800-123-4567|||", "Sample 2 (To Edit before dialing)|[a][p][n]|||+=00?1&|" })
                .ToArray();
            File.WriteAllLines(Path.Combine(store, "CardsFile.dat"), lines);
            File.WriteAllLines(Path.Combine(store, "__ApplicationSettings"), settings);
            return this;
        }

        public PhoneSession WriteCardsFile(string text)
        {
            File.WriteAllText(Path.Combine(_Store(), "CardsFile.dat"), text);
            return this;
        }

        private string _Store()
        {
            Run();
            return Directory.GetDirectories(Path.Combine(Home, "IsolatedStorage"), "AppFiles", SearchOption.AllDirectories).Single();
        }

        /// <summary>
        /// What the phone printed after the last time it printed the marker.
        /// </summary>
        public static string After(string output, string marker)
        {
            return output.Substring(output.LastIndexOf(marker) + marker.Length);
        }
    }
}
