/*
 * Reports whether the IIS 6 compatibility components are present, as a SharpSetup prerequisite; it
 * installs nothing itself. Status reads the IIS major version from the registry. For version 7 or
 * later it checks three component flags under the InetStp Components key, and it maps each outcome
 * to Installed, NotInstalled or NotAvailable with a translated description. Prepare writes the
 * configuration as a .sspf file and copies the executing assembly into the archive directory. The
 * description texts come from the keys that TranslatableStrings registers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Win32;
using SharpSetup.Base;
using SharpSetup.Prerequisites;
using SharpSetup.Prerequisites.Base;
using SharpSetup.UniversalInstaller;

namespace IISCompatibility
{
    [Serializable]
    [XmlRoot("prerequisiteObject", Namespace = "http://sharpsetup.eu/schemas/prerequisite/2011")]
    [PrerequisiteId("iis6compatility", "IIS 6 Compatibility")]
    public class IIS6CompatibilityPrerequisite : PrerequisiteBase
    {
        /// <summary>
        /// Full hive-prefixed path, the form Registry.GetValue expects.
        /// </summary>
        private const string IISVersionKey = "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\InetStp";
        private const string IIS6ComponentsKey = "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\InetStp\\Components\\";
        /// <summary>
        /// Path relative to HKLM, used with OpenBaseKey so the registry view can be chosen
        /// explicitly.
        /// </summary>
        private const string IIS6ComponentsSubKey = "Software\\Microsoft\\InetStp\\Components\\";

        /// <summary>
        /// Left empty because this prerequisite only reports status, so there is nothing to fetch.
        /// </summary>
        public override void Download()
        {
        }

        public override void Install()
        {
        }

        public override string Name
        {
            get
            {
                return Configuration.GetTranslationOrDefault("IIS6_Compatibility");
            }
        }

        public override void Prepare()
        {
            Configuration.Xml.Save(Path.Combine(this.Configuration.Context.ArchiveDirectory,
                this.Configuration.Name + ".sspf"));
            // File.Copy without the overwrite flag throws IOException if a file with the
            // assembly's name already exists in the archive directory.
            File.Copy(Assembly.GetExecutingAssembly().Location, Path.Combine(this.Configuration.Context.ArchiveDirectory,
                Path.GetFileName(Assembly.GetExecutingAssembly().Location)));
        }

        public override PrerequisiteStatus Status
        {
            get
            {
                var status = new PrerequisiteStatus();
                int version = GetIISVersion();
                // Example cases: MajorVersion 10 leads to the component check, 6 gives
                // NotAvailable, and 0 gives NotInstalled.
                if (version >= 7)
                {
                    if (CheckIIS6Compatibility())
                    {
                        status.Type = PrerequisiteStatusType.Installed;
                        status.Description =
                            Configuration.GetTranslationOrDefault("IIS6_Compatibility_AlreadyInstalled");
                    }
                    else
                    {
                        status.Type = PrerequisiteStatusType.NotInstalled;
                        status.Description = Configuration.GetTranslationOrDefault("IIS6_Compatibility_Required");
                    }
                }
                else
                {
                    // A version of 0 means the InetStp key or its MajorVersion value is absent,
                    // because GetIISVersion falls back to 0 in both cases.
                    if (version <= 0)
                    {
                        status.Type = PrerequisiteStatusType.NotInstalled;
                        status.Description = Configuration.GetTranslationOrDefault("IIS_Required");
                    }
                    else
                    {
                        status.Type = PrerequisiteStatusType.NotAvailable;
                        status.Description =
                            Configuration.GetTranslationOrDefault("IIS6_Compatibility_NotNeeded");
                    }
                }
                return status;
            }
        }

        public static int GetIISVersion()
        {
            // GetValue returns null when the key is missing and the default 0 when only the value
            // is missing, so both cases give 0.
            return (int)(Registry.GetValue(IISVersionKey, "MajorVersion", 0) ?? 0);
        }

        public static bool CheckIIS6Compatibility()
        {
            // On a 64-bit OS this picks the 64-bit view, so a 32-bit installer process reads the
            // native key instead of the redirected one.
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, 
                Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            using (RegistryKey subKey = localKey.OpenSubKey(IIS6ComponentsSubKey))
            {
                // A missing Components key counts as not compatible.
                if (subKey == null) return false;
                // All three values must be nonzero, and a missing value reads as 0, which is
                // false. For example, Metabase=1, WMICompatibility=1 and LegacyScripts=0 give
                // false, and the && chain stops at the first false value.
                return Convert.ToBoolean(subKey.GetValue("Metabase", 0)) &&
                    Convert.ToBoolean(subKey.GetValue("WMICompatibility",0)) &&
                    Convert.ToBoolean(subKey.GetValue("LegacyScripts", 0));
            }
        }

        [Browsable(false)]
        public override IDictionary<string, string> TranslatableStrings
        {
            get
            {
                // Adds entries to the base dictionary. These keys must match the ones Name and
                // Status pass to GetTranslationOrDefault.
                IDictionary<string, string> translations = base.TranslatableStrings;
                translations["IIS6_Compatibility"] = "IIS 6 Compatibility";
                translations["IIS_Required"] = "IIS is required for this installation";
                translations["IIS6_Compatibility_Required"] = "All IIS 6 Compatibility components must be installed on IIS7 or greater versions";
                translations["IIS6_Compatibility_AlreadyInstalled"] =
                    "All IIS 6 Compatibility is already installed on this computer";
                translations["IIS6_Compatibility_NotNeeded"] = "IIS 6 Compatibility components is not required with installed IIS version";
                return translations;
            }
        }
       
    }
}
