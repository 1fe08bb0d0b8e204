using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;

namespace OutlookToFM
{
	[RunInstaller(true)]
	public class O2FMInstaller: Installer	
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public O2FMInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Copies Settings.xml from the folder passed as "testarg" to MailSaverSettings.xml in the
		/// user profile, replacing any existing file. The file name is appended directly, so the
		/// argument must end with a backslash. Any failure is ignored.
		/// </summary>
		public override void Install(IDictionary stateSaver)
		{
			try
			{
				string userFolder = Environment.GetEnvironmentVariable("USERPROFILE");
				string settingsPath = userFolder + @"\MailSaverSettings.xml";

				string sourcePath = Context.Parameters["testarg"];
				sourcePath = sourcePath + @"Settings.xml";
				File.Copy(sourcePath,settingsPath,true) ;
				
			}
			catch
			{
				
			}

			// Runs even when the copy fails, so installation still continues.
			base.Install (stateSaver);
		}

	}
}
