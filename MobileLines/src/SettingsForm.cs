/*
 * A dialog whose two check boxes start from a Settings object; OK and Cancel set its DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobileLines
{
	/// <summary>
	/// Lets the player turn the sound and the tips on or off. OK closes with DialogResult.OK;
	/// Cancel, or closing the dialog, with DialogResult.Cancel.
	/// </summary>
	public class SettingsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox chkAllowSound;
		private System.Windows.Forms.CheckBox chkShowTip;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;

		public SettingsForm(Settings aoSettings)
		{
			InitializeComponent();
			chkAllowSound.Checked = aoSettings.AllowSound;
			chkShowTip.Checked = aoSettings.ShowTip;
		}// Constructor

		/// <summary>
		/// Reads the check box live, so it reports the player's changes even after Cancel; nothing
		/// is written back to the Settings passed in.
		/// </summary>
		public bool AllowSound
		{
			get
			{
				return chkAllowSound.Checked;
			}
		}

		public bool ShowTip
		{
			get
			{
				return chkShowTip.Checked;
			}
		}

		private void InitializeComponent()
		{
			this.chkAllowSound = new System.Windows.Forms.CheckBox();
			this.chkShowTip = new System.Windows.Forms.CheckBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// chkAllowSound
			// 
			this.chkAllowSound.Location = new System.Drawing.Point(12, 12);
			this.chkAllowSound.Size = new System.Drawing.Size(200, 20);
			this.chkAllowSound.Text = "Sound";
			// 
			// chkShowTip
			// 
			this.chkShowTip.Location = new System.Drawing.Point(12, 38);
			this.chkShowTip.Size = new System.Drawing.Size(200, 20);
			this.chkShowTip.Text = "Show where the next balls land";
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(12, 70);
			this.cmdOK.Size = new System.Drawing.Size(73, 20);
			this.cmdOK.Text = "OK";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(100, 70);
			this.cmdCancel.Size = new System.Drawing.Size(73, 20);
			this.cmdCancel.Text = "Cancel";
			// 
			// SettingsForm
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(240, 100);
			this.Controls.Add(this.chkAllowSound);
			this.Controls.Add(this.chkShowTip);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.Text = MainForm.m_sApplicationName;
			this.ResumeLayout(false);
		}
	}
}
