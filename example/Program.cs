/*
 * Runs the IIS 6 compatibility prerequisite outside an installer. It builds a configuration from
 * the command line, prints the prerequisite's name, status type and description, then calls
 * Prepare into the archive directory and lists the files found there. It returns 1 with the
 * message on standard error when Prepare throws, and 0 otherwise.
 */
using System;
using System.IO;
using IISCompatibility;
using SharpSetup.Base;
using SharpSetup.Prerequisites;
using SharpSetup.UniversalInstaller;

namespace Example
{
    // Does the installer's part: hands the plug-in its configuration, shows its name and status, and
    // prepares the archive. Usage: Example.exe NAME ARCHIVE_DIR [KEY=TEXT]...
    public static class Program
    {
        public static int Main(string[] args)
        {
            var configuration = new PrerequisiteConfiguration(args[0], new InstallerContext { ArchiveDirectory = args[1] });
            for (int i = 2; i < args.Length; i++)
            {
                // The limit of 2 keeps later '=' signs in the text, so "A=b=c" sets key "A" to
                // "b=c". An argument without '=' yields one element, and translation[1] then
                // throws IndexOutOfRangeException.
                string[] translation = args[i].Split(new[] { '=' }, 2);
                configuration.Translations[translation[0]] = translation[1];
            }
            var prerequisite = new IIS6CompatibilityPrerequisite { Configuration = configuration };
            Console.WriteLine(prerequisite.Name);
            PrerequisiteStatus status = prerequisite.Status;
            Console.WriteLine(status.Type);
            Console.WriteLine(status.Description);
            Directory.CreateDirectory(args[1]);
            try
            {
                prerequisite.Prepare();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            foreach (string file in Directory.GetFiles(args[1]))
            {
                Console.WriteLine(Path.GetFileName(file));
            }
            return 0;
        }
    }
}
