/*
 * Tests the Settings form through its own buttons, found by control name, and through its public
 * fields. Changed moves fields and sets separators, launch program and colour; AssertChanged
 * checks that result after a save and reload, or after an export and import. The last two tests
 * cover registration with a wrong key and the trial, which both registry keys keep and a new
 * Settings reads back.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace OutlookToFM.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The field order of a Settings that has no settings file to read.
        /// </summary>
        static readonly string[] DefaultFields = { "From", "To", "CC", "BCC", "Subject", "Date", "Body", "Attachments", "Size" };

        /// <summary>
        /// Traced from the default order. Subject (index 4) moved up twice gives From, To, Subject,
        /// CC, and so on. From (index 0) moved down twice gives To, Subject, From, CC. Moving the
        /// top item up and the bottom item down then leaves the order unchanged.
        /// </summary>
        static Settings Changed()
        {
            Settings settings = new Settings();
            ListBox fields = (ListBox)settings.Controls["selectedlist"];
            fields.SetSelected(4, true);
            Fresh.Click(settings.Controls["up"]);
            Fresh.Click(settings.Controls["up"]);
            fields.SetSelected(0, true);
            Fresh.Click(settings.Controls["down"]);
            Fresh.Click(settings.Controls["down"]);
            fields.SetSelected(0, true);
            Fresh.Click(settings.Controls["up"]);
            fields.SetSelected(8, true);
            Fresh.Click(settings.Controls["down"]);
            settings.mailseperator.Text = ";";
            settings.fieldseperator.Text = "|";
            settings.valueSeparator.Text = "+";
            settings.launchProgram.Text = "/bin/true";
            // Entry 6 of the colour list reads back as "Red".
            settings.colorComboBox.SelectedIndex = 6;
            return settings;
        }

        static void AssertChanged(Settings settings)
        {
            Assert.Equal(new[] { "To", "Subject", "From", "CC", "BCC", "Date", "Body", "Attachments", "Size" }, settings.GetSelectedFields());
            Assert.Equal(new[] { ";", "|", "+", "/bin/true" }, new[] { settings.mailseperator.Text, settings.fieldseperator.Text, settings.valueSeparator.Text, settings.launchProgram.Text });
            Assert.Equal("Red", settings.colorComboBox.Text);
        }

        [Fact]
        public void SaveKeepsMovedFieldsSeparatorsProgramAndColour()
        {
            string folder = Fresh.Folder();
            Settings first = new Settings();
            Assert.Equal(DefaultFields, first.GetSelectedFields());
            // The default separators are "**+**" between mails, "||" between fields and ","
            // between values.
            Assert.Equal(new[] { "**+**", "||", "," }, new[] { first.mailseperator.Text, first.fieldseperator.Text, first.valueSeparator.Text });

            Settings settings = Changed();
            // Saving writes MailSaverSettings.xml into the folder, and a new Settings reads it
            // back.
            Fresh.Click(settings.Controls["save"]);

            Assert.True(File.Exists(Path.Combine(folder, "MailSaverSettings.xml")));
            AssertChanged(new Settings());
        }

        [Fact]
        public void ImportReadsWhatExportWrote()
        {
            string folder = Fresh.Folder();
            string exported = Path.Combine(folder, "exported.xml");
            Settings settings = Changed();
            ((FileDialog)typeof(Settings).GetField("saveFileDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings)).FileName = exported;
            Fresh.Dialogs(() => Fresh.Click(settings.Controls["export"]), dialog => ((Button)dialog.AcceptButton).PerformClick());
            // With no settings file left, a new Settings starts from the defaults, so the changes
            // below can only come from the import.
            File.Delete(Path.Combine(folder, "MailSaverSettings.xml"));

            Settings other = new Settings();
            Assert.Equal(DefaultFields, other.GetSelectedFields());
            ((FileDialog)typeof(Settings).GetField("openFileDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(other)).FileName = exported;
            Fresh.Dialogs(() => Fresh.Click(other.Controls["import"]), dialog => ((Button)dialog.AcceptButton).PerformClick());

            AssertChanged(other);
        }
    
        [Fact]
        public void RegisterSavesNameAndWrongKeyAndTheTrialGoesOn()
        {
            string folder = Fresh.Folder();
            Settings settings = new Settings();
            // Fills in the Register dialog and confirms it while the click is still blocking.
            Fresh.Dialogs(() => Fresh.Click(settings.Controls["register"]), dialog =>
            {
                ((Register)dialog).customerName.Text = "Anna Berg";
                ((Register)dialog).licenseKey.Text = "not-a-key";
                ((Button)dialog.AcceptButton).PerformClick();
            });

            string saved = File.ReadAllText(Path.Combine(folder, "MailSaverSettings.xml"));
            Assert.Contains("<licenseduser value=\"Anna Berg\" />", saved);
            Assert.Contains("<licensekey value=\"not-a-key\" />", saved);
            // A wrong key is stored but does not license the product.
            Assert.Equal(LicenseType.TrialPeriod, settings.licenseType);
            // Registering does not use up a trial attempt.
            Assert.Equal(30, settings.nAttemptsRemaining);
        }

        [Fact]
        public void TrialStartsAtThirtyInBothKeysCountsDownAndExpires()
        {
            Fresh.Folder();
            Settings settings = new Settings();
            Assert.Equal(LicenseType.TrialPeriod, settings.licenseType);
            Assert.Equal(30, settings.nAttemptsRemaining);
            // A new trial writes the same Type value into both keys.
            Assert.Equal(Registry.CurrentUser.OpenSubKey(Fresh.TrialKey1).GetValue("Type"), Registry.CurrentUser.OpenSubKey(Fresh.TrialKey2).GetValue("Type"));

            settings.DecrementTrialUsage();
            Assert.Equal(29, settings.nAttemptsRemaining);
            // The decrement is stored, so a new instance reads 29.
            Assert.Equal(29, new Settings().nAttemptsRemaining);
            // Without the first key, the count comes from the second.
            Registry.CurrentUser.DeleteSubKeyTree(Fresh.TrialKey1);
            Assert.Equal(29, new Settings().nAttemptsRemaining);

            // Counts down to the last attempt; the license is still a trial at 1.
            while (settings.nAttemptsRemaining > 1)
                settings.DecrementTrialUsage();
            Assert.Equal(LicenseType.TrialPeriod, settings.licenseType);
            // The last decrement, from 1 to 0, expires the trial.
            settings.DecrementTrialUsage();
            Assert.Equal(LicenseType.Expired, settings.licenseType);
            // The expiry is stored, so a new Settings reads it as well.
            Assert.Equal(LicenseType.Expired, new Settings().licenseType);
        }
    }
}
