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
            using (Process phone = Process.Start(start))
            {
                phone.StandardInput.Write(string.Join("\n", lines) + "\n");
                phone.StandardInput.Close();
                string output = phone.StandardOutput.ReadToEnd();
                phone.WaitForExit();
                Assert.True(phone.ExitCode == 0, output + phone.StandardError.ReadToEnd());
                return output;
            }
        }

        public string Run(params string[] lines)
        {
            return Run(new string[0], lines);
        }

        /// <summary>
        /// Writes a file of the app's isolated store, which the first run made.
        /// </summary>
        public void Write(string file, string text)
        {
            string store = Directory.GetDirectories(Path.Combine(Home, "IsolatedStorage"), "AppFiles", SearchOption.AllDirectories).Single();
            File.WriteAllText(Path.Combine(store, file), text);
        }
    }
}
