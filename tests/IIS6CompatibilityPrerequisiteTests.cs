/*
 * Checks the IIS 6 compatibility prerequisite against the real machine. Status is tested by
 * writing the IIS version and component flags under HKLM before reading it. Name is tested by
 * adding a translation to the configuration, and Prepare by running it twice into a fresh
 * temporary folder. Each test builds its prerequisite through Create.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using SharpSetup.Base;
using SharpSetup.Prerequisites;
using SharpSetup.UniversalInstaller;
using Xunit;

namespace IISCompatibility.Tests
{
    // One class, so that the tests that write the machine's registry never run in parallel.
    public class IIS6CompatibilityPrerequisiteTests
    {
        /// <summary>
        /// The configuration name "iis6" is the stem of the settings file that the Prepare test
        /// expects, "iis6.sspf". A null archive directory is passed only by tests that never call
        /// Prepare.
        /// </summary>
        private static IIS6CompatibilityPrerequisite Create(string archiveDirectory)
        {
            var configuration = new PrerequisiteConfiguration("iis6", new InstallerContext { ArchiveDirectory = archiveDirectory });
            return new IIS6CompatibilityPrerequisite { Configuration = configuration };
        }

        [Theory]
        [InlineData(0, 1, PrerequisiteStatusType.NotInstalled, "IIS_Required")]
        [InlineData(6, 1, PrerequisiteStatusType.NotAvailable, "IIS6_Compatibility_NotNeeded")]
        [InlineData(7, 1, PrerequisiteStatusType.Installed, "IIS6_Compatibility_AlreadyInstalled")]
        [InlineData(10, 0, PrerequisiteStatusType.NotInstalled, "IIS6_Compatibility_Required")]
        public void StatusFollowsIISVersionAndCompatibilityParts(int version, int legacyScripts,
            PrerequisiteStatusType type, string descriptionKey)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\InetStp"))
            {
                key.SetValue("MajorVersion", version);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\InetStp\\Components\\"))
            {
                key.SetValue("Metabase", 1);
                key.SetValue("WMICompatibility", 1);
                // Only LegacyScripts varies between cases, so the version 10 case with 0 has
                // exactly one component missing.
                key.SetValue("LegacyScripts", legacyScripts);
            }
            IIS6CompatibilityPrerequisite prerequisite = Create(null);

            PrerequisiteStatus status = prerequisite.Status;

            Assert.Equal(type, status.Type);
            // Translations is left empty, so the expected description is the prerequisite's own
            // default text for the key.
            Assert.Equal(prerequisite.TranslatableStrings[descriptionKey], status.Description);
        }

        [Fact]
        public void NameIsTheConfiguredTranslationOrTheDefault()
        {
            IIS6CompatibilityPrerequisite prerequisite = Create(null);
            Assert.Equal("IIS 6 Compatibility", prerequisite.Name);

            // A configured translation is looked up before the default strings, so it replaces the
            // default name.
            prerequisite.Configuration.Translations["IIS6_Compatibility"] = "IIS 6 legacy parts";
            Assert.Equal("IIS 6 legacy parts", prerequisite.Name);
        }

        [Fact]
        public void PrepareCopiesSettingsAndAssemblyIntoArchiveOnce()
        {
            string archive = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(archive);
            IIS6CompatibilityPrerequisite prerequisite = Create(archive);

            prerequisite.Prepare();

            Assert.Equal("prerequisiteObject", XDocument.Load(Path.Combine(archive, "iis6.sspf")).Root.Name.LocalName);
            Assert.True(File.Exists(Path.Combine(archive, "IISCompatibility.dll")));
            // The test expects a second Prepare into the same folder to throw IOException, because
            // the files from the first call are already there.
            Assert.Throws<IOException>(() => prerequisite.Prepare());
            Directory.Delete(archive, true);
        }
    }
}
