/*
 * Adds export commands to an Outlook explorer window. On click it copies chosen fields of the
 * chosen mails to the clipboard and opens a configured program. The host drives the
 * IDTExtensibility2 methods: OnConnection stores the application and, for a load after startup,
 * runs OnStartupComplete, which builds two toolbar buttons and a Tools submenu and hooks the
 * explorer's Close. Each export handler first passes the license gate in CanContinue, then flags
 * and saves each mail, turns the mails into one string through GetMailData and GetFieldValue, and
 * hands that string to SetClipboardData. The shared settings object supplies license state, flag
 * colour, fields, separators and program path, and CleanResources deletes and releases the
 * controls on shutdown or Close.
 */
using System;
using Extensibility ;
using System.Runtime.InteropServices ;
using Microsoft.Office.Core;
using System.Collections;
using Shell32;
using System.Windows.Forms;

namespace OutlookToFM
{
	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	/// 
	[GuidAttribute("30FBE695-866A-4F2D-B533-52394FDDC28A"),ProgId("Outlook2FM.Connector")]
    public partial class Connector : Extensibility.IDTExtensibility2
	{
        #region Private members
        /// <summary>
        /// Outlook application passed to OnConnection; CleanResources releases it and sets it to
        /// null.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application applicationObject;
        private object addInInstance ;
        private Microsoft.Office.Interop.Outlook.Explorer activeExplorer ;
        /// <summary>
        /// The buttons are held in fields so their wrappers, and the Click handlers attached to
        /// them, stay alive until CleanResources deletes and releases them.
        /// </summary>
        private CommandBarButton exportMailsButton ;
        private CommandBarButton exportFolderButton ;
        private CommandBarButton exportMailsMenu ;
        private CommandBarButton exportFolderMenu ;
        private CommandBarButton settingsMenu ;
        private CommandBarPopup	tools ;
        private CommandBarPopup submenu ;
        /// <summary>
        /// Shared by every handler: license type and trial count, flag colour choice, selected
        /// fields, separators, the program to open and the button icon.
        /// </summary>
        private Settings settings = new Settings();
        /// <summary>
        /// Each tag is both the caption and the Tag of its toolbar button and its menu item.
        /// </summary>
        private string exportMailsTag = "Save mails to FM";
        private string exportFolderTag = "Save folder to FM";
        private string settingsTag = "Export FM Settings";
        private string productName = "Outlook2FM MailSaver";
        #endregion
        #region Constructor

		public Connector()
		{
		}
        #endregion
        #region IDTExtensibility2 methods
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
            Helper.WriteInfoLog("OnConnection");
            applicationObject = (Microsoft.Office.Interop.Outlook.Application) application ;
            addInInstance = addInInst ;
            // A load after startup, for example from the add-ins dialog, gets no OnStartupComplete
            // call from the host, so the controls are built from here instead.
            if (connectMode != Extensibility.ext_ConnectMode.ext_cm_Startup)
            {
                OnStartupComplete(ref custom);
            }
        }

        public  void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
        {
            Helper.WriteInfoLog("OnDisconnection");
            // The host calls OnBeginShutdown only when it is shutting down itself, so an unload
            // while it keeps running starts the cleanup here.
            if (disconnectMode != Extensibility.ext_DisconnectMode.ext_dm_HostShutdown)
            {
                OnBeginShutdown(ref custom);
            }
        }
        
        public void OnAddInsUpdate(ref Array custom)
        {

        }

        /// <summary>
        /// Adds the two buttons to the Standard toolbar and the submenu under Tools, and hooks
        /// their clicks and the explorer's Close.
        /// </summary>
        public void OnStartupComplete(ref Array custom)
        {
            Helper.WriteInfoLog("OnStartupComplete");
            // Any failure, such as a missing "Standard" bar or "Tools" menu, is logged and stops
            // the remaining controls from being created.
            try
            {
                activeExplorer = applicationObject.ActiveExplorer();
                CommandBarControls standard = activeExplorer.CommandBars["Standard"].Controls;
                exportMailsButton = AddButton(standard, exportMailsTag, new _CommandBarButtonEvents_ClickEventHandler(exportMails_Click));
                exportFolderButton = AddButton(standard, exportFolderTag, new _CommandBarButtonEvents_ClickEventHandler(exportFolder_Click));
                // A failed picture only leaves the two buttons with a caption alone; the menu
                // setup below still runs.
                try
                {
                    // The icon gets a face only where AxHost can convert it to a COM picture.
                    stdole.IPictureDisp face = MyHost.GetIPictureDispFromPicture(settings.Icon.ToBitmap());
                    exportMailsButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    exportMailsButton.Picture = face;
                    exportFolderButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    exportFolderButton.Picture = face;
                }
                catch(Exception excep)
                {
                    Helper.WriteToLog(excep);
                }

                tools = (CommandBarPopup) activeExplorer.CommandBars.ActiveMenuBar.Controls["Tools"];
                // The last argument marks the popup as temporary, so Office does not keep it in
                // the saved menu layout.
                submenu = (CommandBarPopup) tools.Controls.Add(MsoControlType.msoControlPopup, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, true);
                submenu.Caption = productName;
                exportMailsMenu = AddButton(submenu.Controls, exportMailsTag, new _CommandBarButtonEvents_ClickEventHandler(exportMails_Click));
                exportFolderMenu = AddButton(submenu.Controls, exportFolderTag, new _CommandBarButtonEvents_ClickEventHandler(exportFolder_Click));
                settingsMenu = AddButton(submenu.Controls, settingsTag, new _CommandBarButtonEvents_ClickEventHandler(settings_Click));

                ((Microsoft.Office.Interop.Outlook.ExplorerEvents_Event) activeExplorer).Close += new Microsoft.Office.Interop.Outlook.ExplorerEvents_CloseEventHandler(Connector_ExplorerEvents_Event_Close);
            }
            catch(Exception excep)
            {
                Helper.WriteToLog(excep);
            }
        }
        
        public void OnBeginShutdown(ref Array custom)
        {
            CleanResources();
        }
        /// <summary>
        /// Each control is deleted from its bar before its COM wrapper is released, because Delete
        /// needs the live wrapper. The fields are then nulled so that no handler can reach a
        /// released object. An exception at any step is logged and skips every step after it.
        /// </summary>
        private void CleanResources()
        {
            Helper.WriteInfoLog("CleanResources");
            try
            {
                exportMailsButton.Delete( System.Reflection.Missing.Value );
                exportFolderButton.Delete( System.Reflection.Missing.Value );
                exportMailsMenu.Delete( System.Reflection.Missing.Value );
                exportFolderMenu.Delete( System.Reflection.Missing.Value );
                settingsMenu.Delete( System.Reflection.Missing.Value );
                if ( applicationObject != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject ( applicationObject ) ;
                if ( addInInstance != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject ( addInInstance  ) ;
                if ( exportMailsButton != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject ( exportMailsButton  ) ;
                if ( exportMailsMenu != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject ( exportMailsMenu  ) ;
                if ( exportFolderButton != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject ( exportFolderButton  ) ;
                if ( exportFolderMenu != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject ( exportFolderMenu  ) ;
                if ( settingsMenu != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject ( settingsMenu  ) ;

                applicationObject = null ;
                addInInstance = null ;
                exportMailsButton = null ;
                exportFolderButton = null ;
                exportMailsMenu = null ;
                exportFolderMenu = null ;
                settingsMenu = null ;
                Helper.WriteInfoLog("All cleaning successful");
                // Forces a collection now so that COM wrappers with no remaining reference are
                // reclaimed without waiting for the next one.
                GC.Collect();
            }
            catch(Exception excep)
            {
                Helper.WriteToLog(excep);
            }
        }
        #endregion

        #region Button handlers
        /// <summary>
        /// Gates both exports. It returns true for a permanent license or a trial license, and for
        /// a trial it calls DecrementTrialUsage. It returns false for an expired license or any
        /// other value.
        /// </summary>
        private bool CanContinue()
        {
            bool success = true;
            switch ( settings.licenseType )
            {    
                case LicenseType.Permanent:
                    Helper.WriteInfoLog("Permanent");
                    break;
                case LicenseType.TrialPeriod:
                    // The message shows the count before decrementing, minus one: with 5 attempts
                    // remaining the box says 4, and DecrementTrialUsage is called afterwards.
                    MessageBox.Show( string.Format( "{0} more attempts remaining in the trial period.", 
                        settings.nAttemptsRemaining - 1 ), productName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    settings.DecrementTrialUsage();
                    Helper.WriteInfoLog("TrialPeriod");
                    break;
                case LicenseType.Expired:
                    MessageBox.Show("The license has expired. Please purchase a license and register the product using the Settings menu.", productName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    success = false;
                    Helper.WriteInfoLog("Expired");
                    break;
                // Any LicenseType value not handled above refuses the export.
                default:
                    Helper.WriteInfoLog("This should never happen");
                    success = false;
                    break;

            }
            return success;
        }
        /// <summary>
        /// Exports every item in the current folder, not just the selection; otherwise it follows
        /// the same steps as exportMails_Click.
        /// </summary>
        private void exportFolder_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (!CanContinue())
            {
                Helper.WriteInfoLog("Can't conitnue");
                return;
            }
            
            
            // The wait cursor is reset at the end even when the export throws, because the outer
            // catch swallows the exception.
            Cursor.Current = Cursors.WaitCursor;
            System.Collections.ArrayList selectedItems = new System.Collections.ArrayList();
            try
            {
                Microsoft.Office.Interop.Outlook.Explorer exp;
                exp = this.applicationObject.ActiveExplorer();

                Microsoft.Office.Interop.Outlook.Items items = exp.CurrentFolder.Items;

                Helper.WriteInfoLog("Count of items: " + items.Count);

                // Outlook collections are 1-based, so i runs from Count-1 down to 0 and items[i+1]
                // is read. With 3 items the order is items[3], items[2], items[1], and the
                // clipboard text lists the mails in that order.
                for (int i = items.Count-1; i >= 0; i--)
                {
                    try
                    {
                        // Items that are not mail, such as meeting requests, fail this cast. The
                        // exception is logged and the item is skipped, so one such item does not
                        // stop the rest of the folder.
                        Microsoft.Office.Interop.Outlook.MailItem item = (Microsoft.Office.Interop.Outlook.MailItem) items[i+1];
                        // The flag colour is the list entry at the index chosen in the settings
                        // colour box.
                        item.FlagIcon = ((Microsoft.Office.Interop.Outlook.OlFlagIcon)settings.listOfFlagEnums[settings.colorComboBox.SelectedIndex]);
                        
                        // The 17-character marker is appended only if the result stays under 100
                        // characters: a request of 82 characters becomes 99, while one of 83 is
                        // left unchanged.
                        if ((item.FlagRequest.Length + " [Exported to FM]".Length) < 100)
                            item.FlagRequest += " [Exported to FM]";
                        
                        // The flag change is saved before the item is collected, so only items
                        // that saved without error are exported.
                        item.Save();
                        selectedItems.Add(item);
                    }
                    catch(Exception excep)
                    {
                        Helper.WriteToLog(excep);
                    }
                }
                // When no item got through, the string is empty and SetClipboardData reports that
                // no mails were processed.
                string strClipData = this.GetMailData(selectedItems);
                SetClipboardData(strClipData);
            }
            catch(Exception excep)
            {
                Helper.WriteToLog(excep);
            }
            Cursor.Current=Cursors.Default;
        }

		/// <summary>
		/// Puts the text on the clipboard with copy set to true, so the data remains after the
		/// application exits. It then opens the program or file named in settings through the
		/// shell.
		/// </summary>
		private void SetClipboardData(string strClipData)
		{
			if (strClipData.Length >0)
			{
				System.Windows.Forms.Clipboard.SetDataObject( strClipData, true);
				ShellClass objShellClass = new ShellClass();
				objShellClass.Open(settings.launchProgram.Text);
				Helper.WriteInfoLog(settings.launchProgram.Text);
			}
			else
			{
				MessageBox.Show("No mails processed", productName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				Helper.WriteInfoLog("No data found");
			}
		}
        /// <summary>
        /// Same flow as exportFolder_Click, but over the explorer's current selection.
        /// </summary>
        private void exportMails_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (!CanContinue())
            {
                Helper.WriteInfoLog("Can't continue, no license");
                return;
            }
            
            Cursor.Current = Cursors.WaitCursor;
            System.Collections.ArrayList selectedItems = new System.Collections.ArrayList();
            try
            {
                Microsoft.Office.Interop.Outlook.Explorer exp;
                exp = this.applicationObject.ActiveExplorer();

                Microsoft.Office.Interop.Outlook.Selection selection = exp.Selection;

                Helper.WriteInfoLog("Count of items: " + selection.Count);

                // The Selection collection is 1-based, so with 2 selected mails the order is
                // selection[1], then selection[2].
                for (int i = 0; i < selection.Count; i++)
                {
                    try
                    {
                        Microsoft.Office.Interop.Outlook.MailItem item = (Microsoft.Office.Interop.Outlook.MailItem) selection[i+1];
                        item.FlagIcon = ((Microsoft.Office.Interop.Outlook.OlFlagIcon)settings.listOfFlagEnums[settings.colorComboBox.SelectedIndex]);
                        
                        if ((item.FlagRequest.Length + " [Exported to FM]".Length) < 100)
                            item.FlagRequest += " [Exported to FM]";
                        
                        item.Save();
                        selectedItems.Add(item);
                    }
                    catch(Exception excep)
                    {
                        Helper.WriteToLog(excep);
                    }
                }
                string strClipData = this.GetMailData(selectedItems);
                SetClipboardData(strClipData);
            }
            catch(Exception excep)
            {
                Helper.WriteToLog(excep);
            }
            Cursor.Current=Cursors.Default;
		}

        /// <summary>
        /// Opens the settings dialog modally; what it changes applies to the next export through
        /// the shared settings object.
        /// </summary>
        private void settings_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            settings.ShowDialog();
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Adds a temporary button, captioned and tagged with the tag, that calls handler.
        /// </summary>
        private CommandBarButton AddButton(CommandBarControls controls, string tag, _CommandBarButtonEvents_ClickEventHandler handler)
        {
            // The last argument marks the button as temporary, so Office does not keep it in the
            // saved toolbar layout.
            CommandBarButton button = (CommandBarButton) controls.Add(MsoControlType.msoControlButton, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, true);
            button.Caption = tag;
            button.Tag = tag;
            button.Click += handler;
            return button;
        }
        /// <summary>
        /// Builds one string from the mails. Each mail's selected fields, in settings order, are
        /// joined by the field separator, and the mails are joined by the mail separator. With
        /// fields Subject and From, field separator "|" and mail separator ";", two mails give
        /// "Hi|A;Re|B". If reading any field throws, that mail is logged and left out, because its
        /// record is appended only after all its fields succeed.
        /// </summary>
        private string GetMailData(System.Collections.ArrayList selectedItems)
        {
            string[] fields = settings.GetSelectedFields();
            string result = "";
            bool firstMail = true;
            for (int i = 0; i < selectedItems.Count; i++)
            {
                string record="";
                Microsoft.Office.Interop.Outlook.MailItem selItem = null;
                try
                {
                    selItem = (Microsoft.Office.Interop.Outlook.MailItem)selectedItems[i];
                    bool first = true;
                    for (int j = 0; j < fields.Length; j++)
                    {
                        // The first field starts the record and each later one is prefixed with
                        // the separator, so no separator leads or trails.
                        if (first)
                        {
                            record = GetFieldValue(selItem,fields[j]);
                            first = false;
                        }
                        else
                        {
                            record = record + settings.fieldseperator.Text + GetFieldValue(selItem,fields[j]);
                        }
                    }
                    // firstMail changes only when a record is actually appended, so a skipped
                    // first mail does not cause a leading mail separator.
                    if (firstMail)
                    {
                        result = record;
                        firstMail = false;
                    }
                    else
                    {
                        result = result + settings.mailseperator.Text + record;
                    }
                }
                catch(Exception excep)
                {
                    Helper.WriteToLog(excep);
                }
            }
            return result;
        }
        /// <summary>
        /// Walks the 1-based Recipients collection and joins the addresses of recipients of the
        /// given type (To, CC or BCC) with the value separator from settings; with no match the
        /// result is empty.
        /// </summary>
        private string GetAddressData(Microsoft.Office.Interop.Outlook.MailItem item,Microsoft.Office.Interop.Outlook.OlMailRecipientType type)
        {
            string result = "";
            for (int i = 0; i < item.Recipients.Count; i++)
            {
                if (item.Recipients[i+1].Type == (int)type)
                {
                    if ("" == result)
                    {
                        result = item.Recipients[i+1].Address;
                    }
                    else
                    {
                        result = result + settings.valueSeparator.Text + item.Recipients[i+1].Address;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Maps a field name from settings to the mail's text. A name not listed here gives an
        /// empty string, which leaves an empty slot between separators.
        /// </summary>
        private string GetFieldValue(Microsoft.Office.Interop.Outlook.MailItem item,string propertyName)
        {
			
            switch (propertyName)
            {
                case "To":
                    return GetAddressData(item,Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo);
                case "Subject":
                    return item.Subject;
                case "From":
                    return item.SenderEmailAddress;
                case "CC":
                    return GetAddressData(item,Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC);
                case "BCC":
                    return GetAddressData(item,Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC);
                case "Attachments":
                    string result = "";
                    // Attachment file names are joined with a fixed comma, not with a separator
                    // from settings.
                    for (int i = 0; i < item.Attachments.Count; i++)
                    {
                        if ("" == result)
                        {
                            result = item.Attachments[i+1].FileName;
                        }
                        else
                        {
                            result = result + "," + item.Attachments[i+1].FileName;
                        }
                    }
                    return result;
                case "Date":
                    // SentOn is written as short date and short time in the current culture,
                    // separated by one space.
                    return item.SentOn.ToShortDateString() + " " + item.SentOn.ToShortTimeString();
                case "Size":
                    return Convert.ToString(item.Size);
                case "Body":
                    return item.Body;
                default:
                    return "";
            }
        }
        #endregion

        /// <summary>
        /// Handler for the explorer's Close event, hooked in OnStartupComplete.
        /// </summary>
        private void Connector_ExplorerEvents_Event_Close()
        {
            CleanResources();
        }
    }
}
