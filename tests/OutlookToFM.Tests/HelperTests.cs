/*
 * Tests the logging helper and the installer. Logging must put exceptions and info lines into two
 * separate files in TEMP, and each info line names the method that called it. The installer must
 * copy Settings.xml, from the folder passed in the testarg parameter, to where a new Settings
 * reads it.
 */
using System;
using System.IO;
using Xunit;

namespace OutlookToFM.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ExceptionAndInfoLandInTheirFilesInTemp()
        {
            string folder = Fresh.Folder();
            Helper.WriteToLog(new InvalidOperationException("disk full"));
            Helper.WriteInfoLog("export started");

            string errors = File.ReadAllText(Path.Combine(folder, "OUTLOOK2FMErrors.txt"));
            string info = File.ReadAllText(Path.Combine(folder, "OUTLOOK2FMInfo.txt"));
            // An exception is written with "Unknown Exception," before its message.
            Assert.Contains("Unknown Exception,disk full", errors);
            Assert.DoesNotContain("export started", errors);
            Assert.Contains(",export started", info);
            // The info line names the calling method, here this test.
            Assert.Contains("M[ExceptionAndInfoLandInTheirFilesInTemp]", info);
        }
    }

    public class InstallerTests
    {
        [Fact]
        public void InstallCopiesTheSettingsThatANewSettingsReads()
        {
            string folder = Fresh.Folder();
            // The testarg value is joined to file names by plain concatenation, so it must end in
            // exactly one slash.
            string output = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
            O2FMInstaller installer = new O2FMInstaller();
            installer.Context = new System.Configuration.Install.InstallContext();
            installer.Context.Parameters["testarg"] = output;
            installer.Install(new System.Collections.Hashtable());

            string installed = Path.Combine(folder, "MailSaverSettings.xml");
            Assert.Equal(File.ReadAllText(output + "Settings.xml"), File.ReadAllText(installed));
            // Replacing "Size" with "Body" in the installed copy proves that Settings reads this
            // file, and that a field named twice is kept twice.
            File.WriteAllText(installed, File.ReadAllText(installed).Replace("\"Size\"", "\"Body\""));
            Assert.Equal(new[] { "From", "To", "CC", "BCC", "Subject", "Date", "Body", "Attachments", "Body" }, new Settings().GetSelectedFields());
        }
    }
}
