/*
 * Dialog with one text box whose text UserName returns; OK, clicked or pressed as Enter, closes it
 * with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobileLines
{
	/// <summary>
	/// Asks for the name that a new best result is saved under.
	/// </summary>
	public class EnterNameForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.Button cmdOK;

		public EnterNameForm()
		{
			InitializeComponent();
		}

		public string UserName
		{
			get
			{
				return txtUserName.Text;
			}
		}

		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(12, 12);
			this.lblName.Size = new System.Drawing.Size(216, 20);
			this.lblName.Text = "A new best result! Your name:";
			// 
			// txtUserName
			// 
			this.txtUserName.Location = new System.Drawing.Point(12, 36);
			this.txtUserName.Size = new System.Drawing.Size(216, 21);
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(12, 66);
			this.cmdOK.Size = new System.Drawing.Size(73, 20);
			this.cmdOK.Text = "OK";
			// 
			// EnterNameForm
			// 
			this.AcceptButton = this.cmdOK;
			this.ClientSize = new System.Drawing.Size(240, 96);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtUserName);
			this.Controls.Add(this.cmdOK);
			this.Text = MainForm.m_sApplicationName;
			this.ResumeLayout(false);
		}
	}
}
