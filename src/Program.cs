/*
 * Configures Internet Explorer settings for the current user by writing under HKEY_CURRENT_USER.
 * Main first maps one host, over both http and https, to the trusted-sites zone. It then switches
 * a list of that zone's custom-level settings to Enable. Each setting name is turned into a
 * registry value name through the CustomLevelSettings dictionary, and each outcome is printed as a
 * status line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SettingsIE
{
    class Program
    {
        /// <summary>
        /// Zone number used both as the value stored under a host's ZoneMap key and as the subkey
        /// name under Zones; it equals Zones.Trusted_sites_Zone.
        /// </summary>
        private const int TRUSTED_SITES_ZONE = 2;
        private const string site = "tenders.portal.example";
        static void Main(string[] args)
        {

            // Runs before the settings step, so the host is already mapped to zone 2 when that
            // zone is loosened.
            AddTrustedSitesToInternetExplorer();
       
            SetCustomLevelSettings();

        }

        /// <summary>
        /// Each call returns a "success:" or "failed:" string rather than throwing, so one failure
        /// does not stop the remaining settings.
        /// </summary>
        private static void SetCustomLevelSettings()
        {
          
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Automatically_prompt_for_ActiveX_controls", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Run_scripts_on_ActiveX_controls_that_are_marked_as_safe", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Run_ActiveX_controls_and_plug_ins", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Run_scripts_on_ActiveX_controls_that_are_not_marked_as_safe", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Behavior_of_binary_and_script", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Allow_previously_unused_ActiveX_controls_to_run_without_prompt", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Allow_Scriptlets", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Download_unsigned_ActiveX_controls", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Download_signed_ActiveX_controls", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "ActiveX_plugins_Download_signed_ActiveX_controls", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "Miscellaneous_Access_data_sources_across_domains", (int)Values.Enable));
            Console.WriteLine(SetCustomLevelSetting(TRUSTED_SITES_ZONE, "Miscellaneous_Include_the_path_to_the_local_directory_when_uploading_files_to_the_server", (int)Values.Enable));

        }

        private static void AddTrustedSitesToInternetExplorer()
        {
            // Each scheme is stored as a separate value name under the same host key, so both
            // calls are needed to cover both schemes.
            AddTrustedSiteToInternetExplorer($"http://{site}");
            AddTrustedSiteToInternetExplorer($"https://{site}");
        }

        static void ChangeDotNetSecurityPolicyForTrustedZoneAssignFullTrust()
        {
            // The folder holding the assembly that defines string is the runtime directory, where
            // caspol.exe is looked for.
            string configDir = Path.GetDirectoryName(Assembly.GetAssembly(typeof(string)).Location);
            string caspol = configDir + Path.DirectorySeparatorChar + "caspol.exe";
            Process proc = Process.Start(new ProcessStartInfo
            {
                FileName = caspol,
                Arguments = "-quiet -machine -chggroup Trusted_Zone FullTrust",
                ErrorDialog = false,
                WindowStyle = ProcessWindowStyle.Hidden
            });
            // A null process throws instead of printing the success message.
            if (proc != null)
            {
                Console.WriteLine("  Added .NET security policy to run all assemblies coming from trusted Web sites with no security restrictions.");
            }
            else
            {
                throw new Exception("  Error: caspol.exe could not be executed.");
            }
        }

        private static void AddTrustedSiteToInternetExplorer(string url)
        {
            Match urlMatch = Regex.Match(url, @"\A(.+)://((.+)\.)?([^.]+\.[^.]+)\Z");
            string protocol = urlMatch.Groups[1].Value;
            string subdomain = urlMatch.Groups[3].Value;
            string domain = urlMatch.Groups[4].Value;

            // When the first pattern does not match, every group is empty. The second pattern then
            // keeps everything after "://" as the domain, for example "localhost".
            if (domain == "") // case of hosts without a dot, such as "localhost"
            {
                Match urlMatch2 = Regex.Match(url, @"\A(.+)://(.+)\Z");
                protocol = urlMatch2.Groups[1].Value;
                subdomain = "";
                domain = urlMatch2.Groups[2].Value;
            }

            if (protocol == "" || domain == "")
            {
                throw new Exception("  Error: invalid URL " + url);
            }

            string registryKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\" + domain;

            // CreateSubKey opens the key if it exists, so running this again overwrites the same
            // values.
            using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(registryKey))
            {
                // Without a subdomain, the scheme value sits directly on the domain key. Otherwise
                // it sits on a child key named after the subdomain, for example
                // Domains\portal.example\tenders with value "https" = 2.
                if (subdomain == "")
                {
                    rKey.SetValue(protocol, TRUSTED_SITES_ZONE);
                }
                else
                {
                    using (RegistryKey rSubKey = rKey.CreateSubKey(subdomain))
                    {
                        rSubKey.SetValue(protocol, TRUSTED_SITES_ZONE);
                    }
                }
            }
            Console.WriteLine("  The site " + url + " is added to the Internet Explorer trusted zone.");
        }


        /// <summary>
        /// Maps readable setting names to the value names written under a zone key. A lookup with a
        /// name not listed throws, and SetCustomLevelSetting reports that as "failed:".
        /// </summary>
        public static Dictionary<string, string> CustomLevelSettings = new Dictionary<string, string>()
        {
            ["ActiveX_plugins_Automatically_prompt_for_ActiveX_controls"] = "2201",
            ["ActiveX_plugins_Run_scripts_on_ActiveX_controls_that_are_marked_as_safe"] = "1405",
            ["ActiveX_plugins_Run_ActiveX_controls_and_plug_ins"] = "1200",
            ["ActiveX_plugins_Run_scripts_on_ActiveX_controls_that_are_not_marked_as_safe"] = "1201",
            ["ActiveX_plugins_Behavior_of_binary_and_script"] = "2000",
            ["ActiveX_plugins_Allow_previously_unused_ActiveX_controls_to_run_without_prompt"] = "1208",
            ["ActiveX_plugins_Allow_Scriptlets"] = "1209",
            ["ActiveX_plugins_Download_unsigned_ActiveX_controls"] = "1004",
            ["ActiveX_plugins_Download_signed_ActiveX_controls"] = "1001",
            ["Miscellaneous_Access_data_sources_across_domains"] = "1406",    
            ["Miscellaneous_Access_data_sources_across_domains"] = "1406",
            ["Miscellaneous_Include_the_path_to_the_local_directory_when_uploading_files_to_the_server"] = "160A",
        };
        public enum Zones
        {
            My_Computer,
            Local_Intranet_Zone,
            Trusted_sites_Zone,
            Internet_Zone,
            Restricted_Sites_Zone
        }
        /// <summary>
        /// Enable is 0, Prompt is 1 and Disable is -1, and these numbers are written as DWORDs.
        /// </summary>
        public enum Values
        {
            Enable,
            Disable = -1,
            Prompt = 1
        }
        // Sets a custom level setting of an IE security zone for the current user
        public static string SetCustomLevelSetting(int zone, string setting, int value)
        {
            // Any exception, such as a missing zone key (null) or an unknown setting name, is
            // turned into a "failed:" message instead of being thrown.
            string successFailureMessage = "";
            try
            {
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(
                    $@"Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\Zones\\{zone}", true);
                // Compares as strings and writes only when the stored value differs, so an
                // already-enabled setting still reports success.
                if (registryKey.GetValue(CustomLevelSettings[setting],zone).ToString() != value.ToString())
                {
                    registryKey.SetValue(CustomLevelSettings[setting], value, RegistryValueKind.DWord);
                }
                registryKey.Close();
                // Underscores become spaces and the number is shown as its enum name, for example
                // "success:ActiveX plugins Allow Scriptlets : Enable".
                successFailureMessage = "success:" + setting.Replace("_", " ") + " : " + ((Values)value).ToString();
            }
            catch (Exception ex)
            {
                successFailureMessage = "failed:" + ex.Message;
            }
            return successFailureMessage;

        }
    }
}
