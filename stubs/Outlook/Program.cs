// Stand-in for the Outlook host program: shows one explorer window over the folder of the mailbox
// file named on the command line, and loads the add-in as Outlook does at its start.
using System;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Interop.Outlook;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Microsoft.Office.Interop.Outlook.Application application = new Microsoft.Office.Interop.Outlook.Application(args[0]);
        Explorer explorer = application.ActiveExplorer();

        ListView mails = new ListView { Dock = DockStyle.Fill, View = View.Details, MultiSelect = true, FullRowSelect = true, HideSelection = false };
        foreach (string column in new[] { "From", "Subject", "Flag", "Flag request" })
            mails.Columns.Add(column, 180);
        for (int i = 1; i <= explorer.CurrentFolder.Items.Count; i++)
            mails.Items.Add(new ListViewItem(new string[4]) { Tag = explorer.CurrentFolder.Items[i] });
        mails.SelectedIndexChanged += delegate
        {
            explorer.Selection.List.Clear();
            foreach (ListViewItem row in mails.SelectedItems)
                explorer.Selection.List.Add(row.Tag);
        };
        // The rows show the mails' current flags, also after the add-in has changed them.
        System.Windows.Forms.Application.Idle += delegate
        {
            foreach (ListViewItem row in mails.Items)
            {
                MailItem mail = (MailItem)row.Tag;
                string[] texts = { mail.SenderEmailAddress, mail.Subject, mail.FlagIcon.ToString(), mail.FlagRequest };
                for (int i = 0; i < texts.Length; i++)
                    if (row.SubItems[i].Text != texts[i])
                        row.SubItems[i].Text = texts[i];
            }
        };

        Form window = new Form { Text = explorer.CurrentFolder.Name + " - Outlook", Width = 760, Height = 300 };
        window.Controls.Add(mails);
        window.Controls.Add(explorer.CommandBars["Standard"].Strip);
        window.Controls.Add(explorer.CommandBars.ActiveMenuBar.Strip);

        IDTExtensibility2 addIn = new OutlookToFM.Connector();
        Array custom = new object[0];
        // The add-in object itself is passed as AddInInst, whereas Office passes the COMAddIn
        // object that stands for the add-in.
        addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
        addIn.OnStartupComplete(ref custom);
        window.FormClosed += delegate
        {
            explorer.Close();
            addIn.OnBeginShutdown(ref custom);
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        };
        System.Windows.Forms.Application.Run(window);
    }
}
