// Stand-in for Microsoft.Office.Interop.Outlook. Its one folder of mails lives in a mailbox XML
// file (format in README.md); MailItem.Save() writes a mail's flag back into that file. The
// explorer's menu bar and Standard toolbar are WinForms strips that the host window shows.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlFlagIcon { olNoFlagIcon = 0, olPurpleFlagIcon = 1, olOrangeFlagIcon = 2, olGreenFlagIcon = 3, olYellowFlagIcon = 4, olBlueFlagIcon = 5, olRedFlagIcon = 6 }

    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    public delegate void ExplorerEvents_CloseEventHandler();

    public interface ExplorerEvents_Event
    {
        event ExplorerEvents_CloseEventHandler Close;
    }

    public class Application
    {
        private readonly Explorer explorer;

        /// <summary>Opens the mailbox file and its folder in one explorer.</summary>
        public Application(string mailboxPath)
        {
            XmlDocument mailbox = new XmlDocument();
            mailbox.Load(mailboxPath);
            MAPIFolder folder = new MAPIFolder();
            folder.Name = mailbox.DocumentElement.GetAttribute("name");
            foreach (XmlElement mail in mailbox.DocumentElement.GetElementsByTagName("mail"))
                folder.Items.List.Add(new MailItem(mail, mailboxPath));
            explorer = new Explorer(folder);
        }

        public Explorer ActiveExplorer()
        {
            return explorer;
        }
    }

    public class Explorer : ExplorerEvents_Event
    {
        private ExplorerEvents_CloseEventHandler close;

        public Explorer(MAPIFolder folder)
        {
            CurrentFolder = folder;
            Selection = new Selection();
            CommandBar menuBar = new CommandBar(new MenuStrip());
            CommandBars = new CommandBars(menuBar, new CommandBar(new ToolStrip { Name = "Standard" }));
            menuBar.Controls.Add(MsoControlType.msoControlPopup, null, null, null, null).Caption = "Tools";
        }

        public MAPIFolder CurrentFolder { get; private set; }

        /// <summary>The mails selected in the host window.</summary>
        public Selection Selection { get; private set; }

        public CommandBars CommandBars { get; private set; }

        event ExplorerEvents_CloseEventHandler ExplorerEvents_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        /// <summary>Closes the explorer: raises its Close event.</summary>
        public void Close()
        {
            if (close != null)
                close();
        }
    }

    public class MAPIFolder
    {
        public string Name;
        public readonly Items Items = new Items();
    }

    /// <summary>A 1-based collection, as Outlook's are.</summary>
    public class OneBased<T>
    {
        public readonly List<T> List = new List<T>();

        public int Count
        {
            get { return List.Count; }
        }

        public T this[object Index]
        {
            // Only a number is taken: a non-numeric string throws here, whereas Outlook's Items
            // also looks up a string by the items' default property.
            get { return List[Convert.ToInt32(Index) - 1]; }
        }
    }

    public class Items : OneBased<object>
    {
    }

    public class Selection : Items
    {
    }

    public class MailItem
    {
        private readonly XmlElement mail;
        private readonly string mailboxPath;

        public MailItem(XmlElement mail, string mailboxPath)
        {
            this.mail = mail;
            this.mailboxPath = mailboxPath;
            SenderEmailAddress = mail.GetAttribute("from");
            Subject = mail.GetAttribute("subject");
            SentOn = XmlConvert.ToDateTime(mail.GetAttribute("sentOn"), XmlDateTimeSerializationMode.Unspecified);
            Size = XmlConvert.ToInt32(mail.GetAttribute("size"));
            FlagIcon = mail.HasAttribute("flagIcon") ? (OlFlagIcon)Enum.Parse(typeof(OlFlagIcon), mail.GetAttribute("flagIcon")) : OlFlagIcon.olNoFlagIcon;
            FlagRequest = mail.GetAttribute("flagRequest");
            Body = mail["body"] == null ? "" : mail["body"].InnerText;
            Recipients = new Recipients();
            Attachments = new Attachments();
            foreach (XmlElement recipient in mail.GetElementsByTagName("recipient"))
                Recipients.List.Add(new Recipient { Type = (int)Enum.Parse(typeof(OlMailRecipientType), recipient.GetAttribute("type")), Address = recipient.GetAttribute("address") });
            foreach (XmlElement attachment in mail.GetElementsByTagName("attachment"))
                Attachments.List.Add(new Attachment { FileName = attachment.GetAttribute("fileName") });
        }

        public string SenderEmailAddress { get; private set; }
        public string Subject { get; private set; }
        public DateTime SentOn { get; private set; }
        public int Size { get; private set; }
        public string Body { get; private set; }
        public Recipients Recipients { get; private set; }
        public Attachments Attachments { get; private set; }
        public OlFlagIcon FlagIcon { get; set; }
        public string FlagRequest { get; set; }

        /// <summary>Writes the flag and the flag request into the mailbox file.</summary>
        public void Save()
        {
            mail.SetAttribute("flagIcon", FlagIcon.ToString());
            mail.SetAttribute("flagRequest", FlagRequest);
            mail.OwnerDocument.Save(mailboxPath);
        }
    }

    public class Recipients : OneBased<Recipient>
    {
    }

    public class Recipient
    {
        public int Type;
        public string Address;
    }

    public class Attachments : OneBased<Attachment>
    {
    }

    public class Attachment
    {
        public string FileName;
    }
}
