using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace OutlookToFM.Tests
{
    /// <summary>The add-in loaded into the Outlook stand-in, as stubs/Outlook joins them.</summary>
    public class ConnectorTests
    {
        /// <summary>
        /// Path of this test's private copy of Inbox.xml; MailItem.Save rewrites this file, so a
        /// test can compare it before and after.
        /// </summary>
        readonly string mailbox;
        readonly Microsoft.Office.Interop.Outlook.Application application;
        readonly Explorer explorer;
        readonly Connector connector;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with a new folder, fresh
        /// trial keys and a newly connected add-in. The settings choose the fields Subject, To, BCC
        /// and Attachments, with ";" between mails, "|" between fields and "+" between values, a
        /// launch program that does nothing, and flag colour 6.
        /// </summary>
        public ConnectorTests()
        {
            string folder = Fresh.Folder();
            File.WriteAllText(Path.Combine(folder, "MailSaverSettings.xml"), "<MailCopier><MailSeparater value=\";\" /><FieldSeparater value=\"|\" /><ValueSeparater value=\"+\" />"
                + "<Field1 value=\"Subject\" /><Field2 value=\"To\" /><Field3 value=\"BCC\" /><Field4 value=\"Attachments\" /><LaunchProgram value=\"/bin/true\" /><flagicon value=\"6\" /></MailCopier>");
            mailbox = Path.Combine(folder, "Inbox.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Inbox.xml"), mailbox);
            application = new Microsoft.Office.Interop.Outlook.Application(mailbox);
            explorer = application.ActiveExplorer();
            connector = new Connector();
            Array custom = new object[0];
            // AddInInst is null; the Connector gets only the Application and reaches the
            // explorer's bars through it.
            connector.OnConnection(application, ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
        }

        /// <summary>
        /// Walks from the menu bar's Tools popup into the add-in's "Outlook2FM MailSaver" popup and
        /// returns that popup's controls.
        /// </summary>
        CommandBarControls Submenu()
        {
            return ((CommandBarPopup)((CommandBarPopup)explorer.CommandBars.ActiveMenuBar.Controls["Tools"]).Controls["Outlook2FM MailSaver"]).Controls;
        }

        /// <summary>
        /// Opens the file anew so the mail comes from disk, not from the MailItem objects the
        /// add-in changed in memory.
        /// </summary>
        static MailItem Saved(string mailbox, int index)
        {
            return (MailItem)new Microsoft.Office.Interop.Outlook.Application(mailbox).ActiveExplorer().CurrentFolder.Items[index];
        }

        [Fact]
        public void StartAddsTheToolbarButtonsAndTheToolsSubmenu()
        {
            CommandBarControls standard = explorer.CommandBars["Standard"].Controls;
            // The add-in gives each toolbar button a Tag equal to its caption.
            Assert.Equal("Save mails to FM", standard["Save mails to FM"].Tag);
            Assert.Equal("Save folder to FM", standard["Save folder to FM"].Tag);
            foreach (string item in new[] { "Save mails to FM", "Save folder to FM", "Export FM Settings" })
                Assert.IsType<CommandBarButton>(Submenu()[item]);
        }

        [Fact]
        public void SaveMailsExportsFlagsAndSavesTheSelectedMails()
        {
            // Items is 1-based, so this selects the first and third mails, in that order.
            explorer.Selection.List.Add(explorer.CurrentFolder.Items[1]);
            explorer.Selection.List.Add(explorer.CurrentFolder.Items[3]);

            // PerformClick raises the ToolStripItem's Click, which the stub forwards to the
            // CommandBarButton's Click event that the add-in handles.
            var shown = Fresh.Dialogs(() => ((CommandBarButton)explorer.CommandBars["Standard"].Controls["Save mails to FM"]).Item.PerformClick());

            Assert.Equal(new[] { "29 more attempts remaining in the trial period." }, shown);
            // Mail 1 then mail 3, in selection order, joined by ";". Within mail 1: Subject
            // "Quarterly figures", To as two addresses joined by "+", an empty BCC, and
            // attachments joined by ",".
            Assert.Equal("Quarterly figures|sales@example.com+tom.hill@example.com||figures.xlsx,summary.pdf;Your order 1043|anna.berg@example.com||invoice-1043.pdf", Clipboard.GetText());
            // The settings' flagicon 6 maps to olRedFlagIcon, whose value is 6.
            Assert.Equal(OlFlagIcon.olRedFlagIcon, Saved(mailbox, 1).FlagIcon);
            // The suffix " [Exported to FM]" is appended to the mail's existing flag request.
            Assert.Equal("Follow up [Exported to FM]", Saved(mailbox, 1).FlagRequest);
            // Mail 2 was not selected, so it keeps having no flag.
            Assert.Equal(OlFlagIcon.olNoFlagIcon, Saved(mailbox, 2).FlagIcon);
            Assert.Equal("Check delivery [Exported to FM]", Saved(mailbox, 3).FlagRequest);
            // A new Settings reads the count from the registry: 30 at the start, minus one for
            // this export.
            Assert.Equal(29, new Settings().nAttemptsRemaining);
        }

        [Fact]
        public void SaveMailsWithNoSelectionProcessesNothing()
        {
            string before = File.ReadAllText(mailbox);
            var shown = Fresh.Dialogs(() => ((CommandBarButton)Submenu()["Save mails to FM"]).Item.PerformClick());

            // The second dialog shown carries the result message.
            Assert.Equal("No mails processed", shown[1]);
            // Nothing was saved, so the mailbox file is byte for byte the same.
            Assert.Equal(before, File.ReadAllText(mailbox));
        }

        [Fact]
        public void SaveFolderExportsEveryMailInReverseOrder()
        {
            Fresh.Dialogs(() => ((CommandBarButton)Submenu()["Save folder to FM"]).Item.PerformClick());

            // The folder is exported from the last mail to the first: 3, 2, 1. Mail 2 has a BCC
            // and no attachments, so its record ends in an empty field.
            Assert.Equal("Your order 1043|anna.berg@example.com||invoice-1043.pdf;Meeting on Friday|anna.berg@example.com|assistant@example.com|;Quarterly figures|sales@example.com+tom.hill@example.com||figures.xlsx,summary.pdf", Clipboard.GetText());
            for (int i = 1; i <= 3; i++)
                Assert.Equal(OlFlagIcon.olRedFlagIcon, Saved(mailbox, i).FlagIcon);
            // Mail 2 had no flag request, so only the suffix remains.
            Assert.Equal(" [Exported to FM]", Saved(mailbox, 2).FlagRequest);

            // Only BCC chosen: the first mail's record is empty and keeps its place.
            ListBox fields = (ListBox)((Settings)typeof(Connector).GetField("settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connector)).Controls["selectedlist"];
            fields.Items.Clear();
            fields.Items.Add("BCC");
            Fresh.Dialogs(() => ((CommandBarButton)Submenu()["Save folder to FM"]).Item.PerformClick());
            Assert.Equal(";assistant@example.com;", Clipboard.GetText());
        }

        [Fact]
        public void ExpiredTrialRefusesTheExport()
        {
            // The trial is shared through the registry, so spending it here makes any Connector
            // created afterwards see it as expired.
            Settings trial = new Settings();
            while (trial.nAttemptsRemaining > 0)
                trial.DecrementTrialUsage();
            Microsoft.Office.Interop.Outlook.Application another = new Microsoft.Office.Interop.Outlook.Application(mailbox);
            Array custom = new object[0];
            // This second add-in works on its own explorer, so the click below goes to it and not
            // to the fixture's Connector.
            new Connector().OnConnection(another, ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
            string before = File.ReadAllText(mailbox);

            var shown = Fresh.Dialogs(() => ((CommandBarButton)another.ActiveExplorer().CommandBars["Standard"].Controls["Save folder to FM"]).Item.PerformClick());

            // The expiry message is the only dialog, and the file stays unchanged.
            Assert.Equal(new[] { "The license has expired. Please purchase a license and register the product using the Settings menu." }, shown);
            Assert.Equal(before, File.ReadAllText(mailbox));
        }

        [Fact]
        public void UnloadRemovesTheButtonsAndTheMenuItems()
        {
            Array custom = new object[0];
            // Unloading by the user must take away every control the add-in added.
            connector.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);

            // The Standard bar held only the add-in's buttons, so after Delete it is empty.
            Assert.Empty(explorer.CommandBars["Standard"].Strip.Items);
            // The submenu popup still resolves; each of its items is gone, and the stub's caption
            // indexer gives null for them.
            Assert.Null(Submenu()["Save mails to FM"]);
            Assert.Null(Submenu()["Save folder to FM"]);
            Assert.Null(Submenu()["Export FM Settings"]);
        }
    }
}
