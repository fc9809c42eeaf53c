/*
 * Runs the built SettingsIE executable under Mono with a throwaway HOME, then checks the registry
 * files Mono writes there and the lines the program prints. Run can copy stub registry files into
 * HOME first, then starts the process and collects its output lines and exit code. Values reads
 * one key's values.xml, and Value reads one named value from it. Both tests check the trusted-site
 * entry and differ only in whether the registry was seeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SettingsIE.Tests
{
    public class ProgramTests
    {
        private static readonly string[] Codes = { "2201", "1405", "1200", "1201", "2000", "1208", "1209", "1004", "1001", "1406", "160A" };
        private const string InternetSettings = ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/internet settings/";

        // Runs the built exe under Mono with HOME set to a new folder, seeded from stubs/ when asked.
        private static (string home, string[] lines, int exitCode) Run(bool seeded)
        {
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            if (seeded)
            {
                string stubs = AppDomain.CurrentDomain.BaseDirectory;
                // Climbs parent folders from the test binaries until one holds a stubs folder, so
                // the seed is found wherever the build output sits.
                while (!Directory.Exists(Path.Combine(stubs, "stubs")))
                {
                    stubs = Path.GetDirectoryName(stubs.TrimEnd(Path.DirectorySeparatorChar));
                }
                string seed = Path.Combine(stubs, "stubs", "registry");
                foreach (string file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
                {
                    // Cutting seed.Length + 1 characters drops the seed prefix and its separator,
                    // so stubs/registry/a/b is copied to .mono/registry/a/b under HOME.
                    string target = Path.Combine(home, ".mono", "registry", file.Substring(seed.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            // Quoting the exe path keeps a path with spaces as one argument to mono.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SettingsIE.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["HOME"] = home;
            using (Process proc = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return (home, output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries), proc.ExitCode);
            }
        }

        private static XElement Values(string home, string key)
        {
            return XDocument.Load(Path.Combine(home, InternetSettings + key, "values.xml")).Root;
        }

        private static string Value(XElement values, string name)
        {
            // Single throws unless exactly one value element has that name, so a missing or
            // duplicated value fails the test.
            return values.Elements("value").Single(v => (string)v.Attribute("name") == name).Value;
        }

        private static void AssertTrustedSiteAdded(string home, string[] lines)
        {
            XElement site = Values(home, "zonemap/domains/portal.example/tenders");
            Assert.Equal("2", Value(site, "http"));
            Assert.Equal("2", Value(site, "https"));
            Assert.Equal(2, lines.Count(l => l.Contains("is added to the Internet Explorer trusted zone.")));
        }

        [Fact]
        public void AddsTrustedSiteAndEnablesZoneSettings()
        {
            var (home, lines, exitCode) = Run(seeded: true);

            Assert.Equal(0, exitCode);
            AssertTrustedSiteAdded(home, lines);
            XElement zone = Values(home, "zones/2");
            Assert.All(Codes, code => Assert.Equal("0", Value(zone, code)));
            Assert.Equal(12, lines.Count(l => l.StartsWith("success:") && l.EndsWith(" : Enable")));
        }

        [Fact]
        public void ReportsEachSettingAsFailedWhenTheZoneKeyIsMissing()
        {
            // Without seeding, HOME has no zone key, yet the program is still expected to exit 0
            // and add the site while reporting each setting as failed.
            var (home, lines, exitCode) = Run(seeded: false);

            Assert.Equal(0, exitCode);
            AssertTrustedSiteAdded(home, lines);
            Assert.Equal(12, lines.Count(l => l.StartsWith("failed:")));
        }
    }
}
