/*
 * Fixed-size dialog that collects a customer name and a license key. Both are kept in public text
 * boxes, so the caller reads them after the dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace OutlookToFM
{
	public class Register : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.TextBox customerName;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.TextBox licenseKey;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.ComponentModel.Container components = null;

		public Register()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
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
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Register));
			this.label3 = new System.Windows.Forms.Label();
			this.customerName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.licenseKey = new System.Windows.Forms.TextBox();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(104, 24);
			this.label3.TabIndex = 22;
			this.label3.Text = "Customer Name:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// customerName
			// 
			this.customerName.Location = new System.Drawing.Point(112, 8);
			this.customerName.Name = "customerName";
			this.customerName.Size = new System.Drawing.Size(152, 20);
			this.customerName.TabIndex = 23;
			this.customerName.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 24);
			this.label1.TabIndex = 24;
			this.label1.Text = "License Key:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// licenseKey
			// 
			this.licenseKey.Location = new System.Drawing.Point(112, 40);
			this.licenseKey.Name = "licenseKey";
			this.licenseKey.Size = new System.Drawing.Size(152, 20);
			this.licenseKey.TabIndex = 25;
			this.licenseKey.Text = "";
			// 
			// OK
			// 
			this.OK.Location = new System.Drawing.Point(112, 72);
			this.OK.Name = "OK";
			this.OK.TabIndex = 26;
			this.OK.Text = "&OK";
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(192, 72);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 27;
			this.Cancel.Text = "&Cancel";
			// 
			// Register
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(272, 101);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.licenseKey);
			this.Controls.Add(this.customerName);
			this.Controls.Add(this.label3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Register";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Register";
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// OK only closes the form, while Cancel closes it through its DialogResult. Enter and
		/// Escape trigger the same two buttons.
		/// </summary>
		private void OK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
