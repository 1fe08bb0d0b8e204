/*
 * Provides a Windows Forms dialog for mail export settings: an ordered list of field names, three
 * separator strings, a program path and an Outlook flag colour, stored as XML in the user's
 * profile folder. The constructor fills the colour list, loads the XML (using built-in defaults if
 * loading throws) and then works out the license state from the customer name and key that loading
 * read. Save, Export and Register all write through SaveXmlDoc, while Import only loads into the
 * form. The license is Permanent when encrypting the customer name gives the stored key; otherwise
 * it is a trial whose remaining count is kept encrypted under two current-user registry keys and
 * lowered by DecrementTrialUsage.
 */
namespace OutlookToFM
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using EncryptionClassLibrary.Encryption;

	// Enum for license type
	public enum LicenseType {TrialPeriod=1, Permanent=2, Expired=3};

	/// <summary>
	/// Summary description for Settings.
	/// </summary>
	public class Settings : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starting trial count, used whenever no stored count can be read from the registry.
		/// </summary>
		private const int MAX_ALLOWED_TRIAL = 30;
		private System.Windows.Forms.ListBox selectedlist;

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.PictureBox up;
		private System.Windows.Forms.PictureBox down;
		private System.Windows.Forms.Button save;
		private System.Windows.Forms.Button export;
		private System.Windows.Forms.Button import;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.GroupBox separators;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.TextBox mailseperator;
		public System.Windows.Forms.TextBox fieldseperator;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.TextBox valueSeparator;
		public System.Windows.Forms.TextBox launchProgram;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button browse;
		private System.Windows.Forms.OpenFileDialog launchProgramDialog;
		private System.Windows.Forms.Button register;
		public System.Windows.Forms.ComboBox colorComboBox;
		private System.Windows.Forms.Label label6;
		/// <summary>
		/// Key text shared by EncryptData and DecryptData, so stored counts and license keys only
		/// round-trip while both use this same value.
		/// </summary>
		private string SYMMETRIC_KEY = "SYMMETRIC_KEY_PLACEHOLDER";
		/// <summary>
		/// Current-user registry subkey whose "Type" value holds the encrypted remaining count;
		/// GetLicenseDetails reads it first.
		/// </summary>
		private string FirstUsageKey1 = @"Software\Microsoft\Office\Outlook\OExeEnums";
		/// <summary>
		/// Second subkey holding the same encrypted count; it is read only when the first one
		/// cannot be read.
		/// </summary>
		private string FirstUsageKey2 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\NetLogonO";
		/// <summary>
		/// License key text, filled from the settings file or the Register dialog and compared in
		/// IsPermanentLicensePresent.
		/// </summary>
		private string strKeyName = "";
		private string strCustomerName = "";

		// License type
		public LicenseType licenseType = LicenseType.TrialPeriod;

		// Attempts remaining with trial
		public int nAttemptsRemaining = 0;
		// flag color arrays
		public System.Collections.ArrayList listOfFlagEnums = new System.Collections.ArrayList();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Single settings file path, used by the constructor's load, by SaveXmlDoc and as the
		/// source file that Export copies.
		/// </summary>
		private string settingspath = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\" + "MailSaverSettings.xml";
		private System.Windows.Forms.Button cancel;

		public Settings()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// set flag icon color
			string[] enumOutlookColors = Enum.GetNames(typeof(Microsoft.Office.Interop.Outlook.OlFlagIcon));
			// Strips the enum name down to a display word, e.g. "olRedFlagIcon" becomes "Red".
			foreach(string w in enumOutlookColors)
				colorComboBox.Items.Add(w.Replace("FlagIcon","").Replace("ol",""));
			// Create and Enumerator
			System.Array arrayOfEnums = Enum.GetValues(typeof(Microsoft.Office.Interop.Outlook.OlFlagIcon));
			// GetNames and GetValues list the enum in the same order, so combo index i matches
			// listOfFlagEnums[i]; the saved "flagicon" value is that index.
			foreach(object s in arrayOfEnums)
				listOfFlagEnums.Add(s);

			// Set before loading so there is a valid default; the saved index then overrides it.
			colorComboBox.SelectedIndex = 0;			

			// load saved data
			this.LoadSavedData(settingspath);
			// Must run after LoadSavedData, since the license check needs the customer name and
			// key read from the file.
			this.GetLicenseDetails();
		}
		public string[] GetSelectedFields()
		{
			// Returns the field names in the order shown in the list, which is the order the up
			// and down arrows arrange.
			string[] selects = new string[selectedlist.Items.Count];
			for(int i=0; i<selectedlist.Items.Count;i++)
				selects[i] = (string) selectedlist.Items[i];
			return selects;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Settings));
			this.selectedlist = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.save = new System.Windows.Forms.Button();
			this.up = new System.Windows.Forms.PictureBox();
			this.down = new System.Windows.Forms.PictureBox();
			this.export = new System.Windows.Forms.Button();
			this.import = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.separators = new System.Windows.Forms.GroupBox();
			this.valueSeparator = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mailseperator = new System.Windows.Forms.TextBox();
			this.fieldseperator = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.launchProgram = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.browse = new System.Windows.Forms.Button();
			this.launchProgramDialog = new System.Windows.Forms.OpenFileDialog();
			this.register = new System.Windows.Forms.Button();
			this.colorComboBox = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.cancel = new System.Windows.Forms.Button();
			this.separators.SuspendLayout();
			this.SuspendLayout();
			// 
			// selectedlist
			// 
			this.selectedlist.Location = new System.Drawing.Point(8, 32);
			this.selectedlist.Name = "selectedlist";
			this.selectedlist.Size = new System.Drawing.Size(176, 121);
			this.selectedlist.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "Fields";
			// 
			// save
			// 
			this.save.Location = new System.Drawing.Point(440, 168);
			this.save.Name = "save";
			this.save.Size = new System.Drawing.Size(72, 24);
			this.save.TabIndex = 12;
			this.save.Text = "&Save";
			this.save.Click += new System.EventHandler(this.save_Click);
			// 
			// up
			// 
			this.up.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.up.Image = ((System.Drawing.Image)(resources.GetObject("up.Image")));
			this.up.Location = new System.Drawing.Point(136, 16);
			this.up.Name = "up";
			this.up.Size = new System.Drawing.Size(24, 16);
			this.up.TabIndex = 13;
			this.up.TabStop = false;
			this.up.Click += new System.EventHandler(this.up_Click);
			// 
			// down
			// 
			this.down.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.down.Image = ((System.Drawing.Image)(resources.GetObject("down.Image")));
			this.down.Location = new System.Drawing.Point(160, 16);
			this.down.Name = "down";
			this.down.Size = new System.Drawing.Size(24, 16);
			this.down.TabIndex = 14;
			this.down.TabStop = false;
			this.down.Click += new System.EventHandler(this.down_Click);
			// 
			// export
			// 
			this.export.Location = new System.Drawing.Point(440, 40);
			this.export.Name = "export";
			this.export.Size = new System.Drawing.Size(72, 24);
			this.export.TabIndex = 15;
			this.export.Text = "&Export";
			this.export.Click += new System.EventHandler(this.export_Click);
			// 
			// import
			// 
			this.import.Location = new System.Drawing.Point(440, 72);
			this.import.Name = "import";
			this.import.Size = new System.Drawing.Size(72, 23);
			this.import.TabIndex = 16;
			this.import.Text = "&Import";
			this.import.Click += new System.EventHandler(this.import_Click);
			// 
			// separators
			// 
			this.separators.Controls.Add(this.valueSeparator);
			this.separators.Controls.Add(this.label1);
			this.separators.Controls.Add(this.mailseperator);
			this.separators.Controls.Add(this.fieldseperator);
			this.separators.Controls.Add(this.label4);
			this.separators.Controls.Add(this.label3);
			this.separators.Location = new System.Drawing.Point(192, 32);
			this.separators.Name = "separators";
			this.separators.Size = new System.Drawing.Size(232, 120);
			this.separators.TabIndex = 19;
			this.separators.TabStop = false;
			this.separators.Text = "Separators";
			// 
			// valueSeparator
			// 
			this.valueSeparator.Location = new System.Drawing.Point(80, 88);
			this.valueSeparator.Name = "valueSeparator";
			this.valueSeparator.Size = new System.Drawing.Size(144, 20);
			this.valueSeparator.TabIndex = 24;
			this.valueSeparator.Text = ",";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 88);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 24);
			this.label1.TabIndex = 23;
			this.label1.Text = "Value :";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// mailseperator
			// 
			this.mailseperator.Location = new System.Drawing.Point(80, 24);
			this.mailseperator.Name = "mailseperator";
			this.mailseperator.Size = new System.Drawing.Size(144, 20);
			this.mailseperator.TabIndex = 22;
			this.mailseperator.Text = "**+**";
			// 
			// fieldseperator
			// 
			this.fieldseperator.Location = new System.Drawing.Point(80, 56);
			this.fieldseperator.Name = "fieldseperator";
			this.fieldseperator.Size = new System.Drawing.Size(144, 20);
			this.fieldseperator.TabIndex = 21;
			this.fieldseperator.Text = "||";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(56, 24);
			this.label4.TabIndex = 20;
			this.label4.Text = "Mail :";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 24);
			this.label3.TabIndex = 19;
			this.label3.Text = "Field :";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// launchProgram
			// 
			this.launchProgram.Location = new System.Drawing.Point(112, 168);
			this.launchProgram.Name = "launchProgram";
			this.launchProgram.Size = new System.Drawing.Size(136, 20);
			this.launchProgram.TabIndex = 28;
			this.launchProgram.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 168);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(112, 24);
			this.label5.TabIndex = 27;
			this.label5.Text = "Program to Launch :";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// browse
			// 
			this.browse.Location = new System.Drawing.Point(248, 168);
			this.browse.Name = "browse";
			this.browse.Size = new System.Drawing.Size(24, 21);
			this.browse.TabIndex = 29;
			this.browse.Text = "...";
			this.browse.Click += new System.EventHandler(this.browse_Click);
			// 
			// register
			// 
			this.register.Location = new System.Drawing.Point(440, 104);
			this.register.Name = "register";
			this.register.Size = new System.Drawing.Size(72, 23);
			this.register.TabIndex = 30;
			this.register.Text = "&Register";
			this.register.Click += new System.EventHandler(this.register_Click);
			// 
			// colorComboBox
			// 
			this.colorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.colorComboBox.Location = new System.Drawing.Point(344, 168);
			this.colorComboBox.Name = "colorComboBox";
			this.colorComboBox.Size = new System.Drawing.Size(80, 21);
			this.colorComboBox.TabIndex = 31;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(280, 168);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 24);
			this.label6.TabIndex = 32;
			this.label6.Text = "Flag Colour";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(440, 136);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(72, 23);
			this.cancel.TabIndex = 33;
			this.cancel.Text = "&Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// Settings
			// 
			this.AcceptButton = this.save;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(522, 202);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.colorComboBox);
			this.Controls.Add(this.register);
			this.Controls.Add(this.browse);
			this.Controls.Add(this.launchProgram);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.separators);
			this.Controls.Add(this.import);
			this.Controls.Add(this.export);
			this.Controls.Add(this.down);
			this.Controls.Add(this.up);
			this.Controls.Add(this.save);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.selectedlist);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Settings";
			this.Text = "Settings for Outlook2FM MailSaver";
			this.separators.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Create an element holding the given value in its "value" attribute
		/// </summary>
		private System.Xml.XmlElement GetXmlElement(System.Xml.XmlDocument doc, string strName, string attributeValue)
		{
			// Builds a detached element, e.g. ("Field1", "From") gives <Field1 value="From" />;
			// the caller appends it.
			System.Xml.XmlElement element = doc.CreateElement(strName);
			System.Xml.XmlAttribute attrib = doc.CreateAttribute("value");
			attrib.Value = attributeValue;
			element.Attributes.Append(attrib);
			return element;
		}

		/// <summary>
		/// Save xml doc to file
		/// </summary>
		private bool SaveXmlDoc()
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlElement element = doc.CreateElement("MailCopier");
			try 
			{
				// Get Mail Seperator
				element.AppendChild(GetXmlElement(doc, "MailSeparater",this.mailseperator.Text));
				// Get field seperator
				element.AppendChild(GetXmlElement(doc,"FieldSeparater",this.fieldseperator.Text));
				// Get value seperator
				element.AppendChild(GetXmlElement(doc,"ValueSeparater",this.valueSeparator.Text));
				// Get fields
				for(int i=0; i<this.selectedlist.Items.Count;i++)
					element.AppendChild(GetXmlElement(doc,"Field"+Convert.ToString(i+1),(string)this.selectedlist.Items[i]));
				// Program to launch
				element.AppendChild(GetXmlElement(doc,"LaunchProgram",this.launchProgram.Text));

				// License entries are written only when both name and key are non-empty, so a
				// partly filled registration is not saved.
				if (this.strCustomerName != "" && this.strKeyName != "")
				{
					element.AppendChild(GetXmlElement(doc, "licenseduser", this.strCustomerName));
					element.AppendChild(GetXmlElement(doc, "licensekey", this.strKeyName));
				}
				// get colors.
				element.AppendChild(GetXmlElement(doc,"flagicon",Convert.ToString(colorComboBox.SelectedIndex)));

				// The root is attached only after all children are built, so an exception earlier
				// never reaches the Save call.
				doc.AppendChild(element);
				// Errors are logged and shown, and false tells the caller that nothing was saved.
				doc.Save(settingspath);
				return true;
			}
			catch(Exception e) 
			{
				Helper.WriteToLog(e.Message);
				MessageBox.Show("Settings cannot be saved [" + e.Message + "]");
				return false;
			}
		}

		private void save_Click(object sender, System.EventArgs e)
		{
			if(SaveXmlDoc())
				this.Close();
		}

		private void up_Click(object sender, System.EventArgs e)
		{
			// Ascending order lets a block of selected items move together: with items 1 and 2
			// selected, item 1 swaps into 0 first, then item 2 swaps into the freed slot 1.
			for(int i=0; i<selectedlist.Items.Count; i++)
			{
				// An item already at the top stays where it is.
				if(selectedlist.GetSelected(i) && i!=0)
				{
					string moveup = (string) selectedlist.Items[i];
					selectedlist.Items[i] = selectedlist.Items[i-1];
					selectedlist.Items[i-1] = moveup;
					selectedlist.SetSelected(i,false);
					selectedlist.SetSelected(i-1,true);
				}
			}
		}

		private void down_Click(object sender, System.EventArgs e)
		{
			// Descending order is the mirror of up_Click, so a selected block moves down without
			// one item overtaking another.
			for(int i=selectedlist.Items.Count-1; i>=0; i--)
			{
				if(selectedlist.GetSelected(i) && i!=selectedlist.Items.Count-1)
				{
					string movedown = (string) selectedlist.Items[i];
					selectedlist.Items[i] = selectedlist.Items[i+1];
					selectedlist.Items[i+1] = movedown;
					selectedlist.SetSelected(i,false);
					selectedlist.SetSelected(i+1,true);
				}
			}
		}

		/// <summary>
		/// Load saved settings from xml file
		/// </summary>
		private void LoadSavedData(string path)
		{
			try
			{
				System.Xml.XmlDocument settings = new System.Xml.XmlDocument();
				// Stops the loader from fetching any external DTD or entity that the file refers
				// to.
				settings.XmlResolver = null;
				// A missing or malformed file throws here and the catch block fills in defaults.
				settings.Load(path);
				System.Xml.XmlNodeList nodelist=null;

				// getMailseperator
				nodelist = settings.GetElementsByTagName("MailSeparater");
				if(nodelist.Count >0)
					this.mailseperator.Text = nodelist[0].Attributes.GetNamedItem("value").Value;

				// get field seperator
				nodelist = settings.GetElementsByTagName("FieldSeparater");
				if(nodelist.Count >0)
					this.fieldseperator.Text = nodelist[0].Attributes.GetNamedItem("value").Value;

				// get seperator
				nodelist = settings.GetElementsByTagName("ValueSeparater");
				if(nodelist.Count >0)
					this.valueSeparator.Text = nodelist[0].Attributes.GetNamedItem("value").Value;

				// clear selected list
				selectedlist.Items.Clear();

				// XLM TreeStructure: Each node "<-->" each value fetch from "value" attribute the path of node
				//  MailCopier
				//          <-> ValueSeperator
				//                 |<--> value
				//          <-> MailSeparator
				//          <-> FieldSeparator
				//          <-> Field1
				//          <-> Field2
				//          <-> .
				//          <-> .
				//          <-> .
				//          <-> Fieldn
				//          <-> LaunchProgram
				//          <-> flagicon
				
				// Create a nodelist containing the tags enclosed by the "tagname" tags
				// for the MailCopier tag

				for (int i=0; i<settings.ChildNodes[0].ChildNodes.Count; i++)
				{
					// Reads only direct children of the first root node, in document order, so
					// fields are listed in file order, not by the number in their tag.
					string nodeName = settings.ChildNodes[0].ChildNodes[i].Name;
					string tag = "Field";
					// First retrieve the tag's value
					if(nodeName.StartsWith(tag))
					{
						try
						{
							// "Field3" gives "3", which parses; "FieldSeparater" gives "Separater"
							// and bare "Field" gives an empty string, both of which fail
							// Convert.ToInt32 and are skipped by the empty catch.
							string tagval = nodeName.Substring(tag.Length,nodeName.Length-tag.Length);
							Convert.ToInt32(tagval);
							this.selectedlist.Items.Add(settings.ChildNodes[0].ChildNodes[i].Attributes.GetNamedItem("value").Value);
						}
						catch
						{
						}
					}
				}

				// get license details
				nodelist = settings.GetElementsByTagName("licenseduser");
				// Runs after the field loop; if an earlier step throws, the license values are not
				// read and keep what they had before.
				if(nodelist.Count >0)
					this.strCustomerName = nodelist[0].Attributes.GetNamedItem("value").Value;
				// get license key
				nodelist = settings.GetElementsByTagName("licensekey");
				if(nodelist.Count >0)
					this.strKeyName = nodelist[0].Attributes.GetNamedItem("value").Value;
				// get launch program
				nodelist = settings.GetElementsByTagName("LaunchProgram");
				if(nodelist.Count >0)
					this.launchProgram.Text = nodelist[0].Attributes.GetNamedItem("value").Value;
				// get colors.
				nodelist = settings.GetElementsByTagName("flagicon");
				// An index outside the combo's range throws, which sends control to the catch and
				// resets the separators and field list even though they were already loaded.
				if(nodelist.Count >0)
					colorComboBox.SelectedIndex = Convert.ToInt32(nodelist[0].Attributes.GetNamedItem("value").Value);
			}
			catch
			{
				// Any exception in loading, whether a missing file, a missing "value" attribute or
				// a bad index, replaces the separators and field list with the defaults below.
				LoadDefaultSelectedList();
			}
		}


		/// <summary>
		/// Load Default fields
		/// </summary>
		private void LoadDefaultSelectedList()
		{
			selectedlist.Items.Clear();
			fieldseperator.Text = "||";
			mailseperator.Text = "**+**";
			valueSeparator.Text = ",";
			selectedlist.Items.Add("From");
			selectedlist.Items.Add("To");
			selectedlist.Items.Add("CC"); 
			selectedlist.Items.Add("BCC");
			selectedlist.Items.Add("Subject"); 
			selectedlist.Items.Add("Date"); 
			selectedlist.Items.Add("Body"); 
			selectedlist.Items.Add("Attachments"); 
			selectedlist.Items.Add("Size");
		}

		private void export_Click(object sender, System.EventArgs e)
		{
			// Writes the current form state first so the copied file matches what is on screen; a
			// failed save cancels the export.
			if(!SaveXmlDoc())
				return;
			saveFileDialog.Filter = "All files (*.*)|*.*|Export to FM Settings files (*.xml)|*.xml";
			saveFileDialog.FilterIndex = 2 ;
			saveFileDialog.RestoreDirectory = true ;
			if(DialogResult.OK == saveFileDialog.ShowDialog())
			{
				try
				{
					// Overwrites any existing file at the chosen path.
					System.IO.File.Copy(settingspath,saveFileDialog.FileName,true);
				}
				catch(Exception ex)
				{
					Helper.WriteToLog(ex.Message);
					MessageBox.Show("Settings cannot be exported [" + ex.Message + "]");
				}
			}
		}

		private void import_Click(object sender, System.EventArgs e)
		{
			openFileDialog.Filter = "All files (*.*)|*.*|Export to FM Settings files (*.xml)|*.xml";
			openFileDialog.FilterIndex = 2 ;
			openFileDialog.RestoreDirectory = true ;
			if(DialogResult.OK == openFileDialog.ShowDialog())
				LoadSavedData(openFileDialog.FileName);
		}	

		private void browse_Click(object sender, System.EventArgs e)
		{
			launchProgramDialog.Filter = "FP7 files (*.fp7)|*.fp7|All files (*.*)|*.*";
			if(DialogResult.OK == launchProgramDialog.ShowDialog())
				launchProgram.Text = launchProgramDialog.FileName;
		}

		private void register_Click(object sender, System.EventArgs e)
		{
			Register rd = new Register();
			rd.customerName.Text = strCustomerName;
			rd.licenseKey.Text = strKeyName;
			// The dialog result is ignored: whatever text the fields hold after the dialog closes
			// is taken back and saved.
			rd.ShowDialog(this);
			strCustomerName = rd.customerName.Text;
			strKeyName = rd.licenseKey.Text;
			SaveXmlDoc();
			// Re-evaluates the license at once so licenseType reflects the newly entered key.
			this.GetLicenseDetails();
		}

		/// <summary>
		/// Decrypts given string
		/// </summary>
		private string DecryptData(string strData)
		{
			string myDecryptedData = "";
			try 
			{
				// The encryption library is set up the same way in EncryptData, which keeps
				// decryption matching.
				EncryptionClassLibrary.Encryption.Symmetric mySymmetric = new EncryptionClassLibrary.Encryption.Symmetric(Symmetric.Provider.Rijndael, true);
				EncryptionClassLibrary.Encryption.Data myKey = new EncryptionClassLibrary.Encryption.Data(SYMMETRIC_KEY);
				EncryptionClassLibrary.Encryption.Data myData = new EncryptionClassLibrary.Encryption.Data();
				myData.Base64 = strData;
				EncryptionClassLibrary.Encryption.Data myEncryptedData = mySymmetric.Decrypt(myData, myKey);
				myDecryptedData = myEncryptedData.ToString();
			}
			catch{}
			return myDecryptedData;
		}
		
		/// <summary>
		/// Encrypts Given string
		/// </summary>
		private string EncryptData(string strData)
		{
			string myEncryptedData = "";
			try
			{
				EncryptionClassLibrary.Encryption.Symmetric mySymmetric = new EncryptionClassLibrary.Encryption.Symmetric(Symmetric.Provider.Rijndael, true);
				EncryptionClassLibrary.Encryption.Data myKey = new EncryptionClassLibrary.Encryption.Data(SYMMETRIC_KEY);
				EncryptionClassLibrary.Encryption.Data myData = new EncryptionClassLibrary.Encryption.Data(strData);
				EncryptionClassLibrary.Encryption.Data myEncryptedData1 = mySymmetric.Encrypt(myData, myKey);
				myEncryptedData = myEncryptedData1.ToBase64();
			}
			catch(Exception e)
			{
				// On failure the user is told and an empty string is returned.
				MessageBox.Show("Data cannot be encrypted, not saving the password [" + e.Message + "]");
			}

			return myEncryptedData;
		}

		/// <summary>
		/// Check to see if a license has already been issued
		/// </summary>
		private bool IsPermanentLicensePresent()
		{
			bool isLicenseKeyCorrect = false;
			try
			{
				// The key is valid only when it equals the Base64 encryption of the customer name
				// under SYMMETRIC_KEY.
				if(EncryptData(strCustomerName) == strKeyName)
					isLicenseKeyCorrect = true;
			}
			catch{}
			return isLicenseKeyCorrect;
		}

		public void DecrementTrialUsage()
		{
			// Example: 30 becomes 29, both registry keys get the encrypted "29", and the reload
			// below reads 29 back; going from 1 to 0 makes the reload report Expired.
			nAttemptsRemaining--;
			// save info to registry
			Microsoft.Win32.RegistryKey regkey1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(FirstUsageKey1);
			regkey1.SetValue("Type",EncryptData(Convert.ToString(this.nAttemptsRemaining)));
			Microsoft.Win32.RegistryKey regkey2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(FirstUsageKey2);
			regkey2.SetValue("Type",EncryptData(Convert.ToString(this.nAttemptsRemaining)));
			// update attempts remaining
			this.GetLicenseDetails();
		}

		private LicenseType GetLicenseDetails()
		{
			// Resets state on every call, so the count always comes fresh from the registry rather
			// than from the previous value in memory.
			licenseType = LicenseType.TrialPeriod;
			nAttemptsRemaining = MAX_ALLOWED_TRIAL;

			// check to see if permanent license is allocated
			if(IsPermanentLicensePresent())
				licenseType = LicenseType.Permanent;
			else
			{
				//
				// find the number of license attempts remaining
				//
				try
				{
					// OpenSubKey returns null for a missing key, so GetValue throws and control
					// moves to the first-run branch.
					Microsoft.Win32.RegistryKey regkey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(FirstUsageKey1);
					this.nAttemptsRemaining = Convert.ToInt32(DecryptData((string)(regkey1.GetValue("Type"))));
				}
				catch
				{
					// There was no data - first time run - save encrypted value
					Microsoft.Win32.RegistryKey regkey1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(FirstUsageKey1);
					// The first key is written with the full count before the second key is read,
					// so a count found only in the second key is used now but not copied back to
					// the first.
					regkey1.SetValue("Type",EncryptData(Convert.ToString(this.nAttemptsRemaining)));

					// Secondary registry
					try
					{
						Microsoft.Win32.RegistryKey regkey2 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(FirstUsageKey2);
						// A count found here replaces the full count set above; if this read also
						// fails, the second key is created with the full count.
						this.nAttemptsRemaining = Convert.ToInt32(DecryptData((string)(regkey2.GetValue("Type"))));
					}
					catch
					{
						// There was no data - first time run - save encrypted value
						Microsoft.Win32.RegistryKey regkey2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(FirstUsageKey2);
						regkey2.SetValue("Type",EncryptData(Convert.ToString(this.nAttemptsRemaining)));
					}
				}

				// report the state
				if(nAttemptsRemaining <= 0 )
					licenseType = LicenseType.Expired;
			}

			// A permanent license skips the registry entirely, leaving nAttemptsRemaining at the
			// full count.
			return licenseType;
		}

		private void cancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
