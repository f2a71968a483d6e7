/*
 * Dialog that reports trial days and runs left for the License it is given and shows its ProductID
 * read-only; after OK the caller reads the typed keys through UnlockKey and ActivationKey.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobileLines
{
	/// <summary>
	/// Shows the evaluation state of the licence and the ProductID to quote when asking for keys,
	/// and takes the unlock key and the activation key.
	/// </summary>
	public class EvaluationInfoForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblState;
		private System.Windows.Forms.Label lblProductID;
		private System.Windows.Forms.TextBox txtProductID;
		private System.Windows.Forms.Label lblUnlockKey;
		private System.Windows.Forms.TextBox txtUnlockKey;
		private System.Windows.Forms.Label lblActivationKey;
		private System.Windows.Forms.TextBox txtActivationKey;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;
		private Cylarel.Licensing.Mobile.License m_License;

		public EvaluationInfoForm()
		{
			InitializeComponent();
		}

		public Cylarel.Licensing.Mobile.License License
		{
			get
			{
				return m_License;
			}
			set
			{
				m_License = value;
				// Read from DaysLeft and RunsLeft, which count no run, unlike IsExpired. Each is
				// -1 where the licence has no such limit.
				double dDaysLeft = m_License.DaysLeft;
				int iRunsLeft = m_License.RunsLeft;
				// Both must be at or below zero, and -1 counts as such: 0 days with no run limit
				// reads as expired, while 5 days with 0 runs still shows the counts.
				if(m_License.HasExpiration && (dDaysLeft <= 0) && (iRunsLeft <= 0))
				{
					lblState.Text = "Your evaluation period has expired.";
				}
				else
				{
					// Math.Floor shows whole days, so 29.9 reads as 29; a part at -1 is left out.
					lblState.Text = "Evaluation version."
						+ ((dDaysLeft >= 0) ? " Days left: " + Math.Floor(dDaysLeft).ToString() + "." : "")
						+ ((iRunsLeft >= 0) ? " Runs left: " + iRunsLeft.ToString() + "." : "");
				}// if expired
				txtProductID.Text = m_License.ProductID;
			}
		}

		public string UnlockKey
		{
			get
			{
				return txtUnlockKey.Text;
			}
		}

		public string ActivationKey
		{
			get
			{
				return txtActivationKey.Text;
			}
		}

		private void InitializeComponent()
		{
			this.lblState = new System.Windows.Forms.Label();
			this.lblProductID = new System.Windows.Forms.Label();
			this.txtProductID = new System.Windows.Forms.TextBox();
			this.lblUnlockKey = new System.Windows.Forms.Label();
			this.txtUnlockKey = new System.Windows.Forms.TextBox();
			this.lblActivationKey = new System.Windows.Forms.Label();
			this.txtActivationKey = new System.Windows.Forms.TextBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblState
			// 
			this.lblState.Location = new System.Drawing.Point(12, 12);
			this.lblState.Size = new System.Drawing.Size(216, 32);
			// 
			// lblProductID
			// 
			this.lblProductID.Location = new System.Drawing.Point(12, 48);
			this.lblProductID.Size = new System.Drawing.Size(216, 16);
			this.lblProductID.Text = "Product ID, to quote when asking for keys:";
			// 
			// txtProductID
			// 
			this.txtProductID.Location = new System.Drawing.Point(12, 66);
			this.txtProductID.ReadOnly = true;
			this.txtProductID.Size = new System.Drawing.Size(216, 21);
			// 
			// lblUnlockKey
			// 
			this.lblUnlockKey.Location = new System.Drawing.Point(12, 94);
			this.lblUnlockKey.Size = new System.Drawing.Size(216, 16);
			this.lblUnlockKey.Text = "Unlock key:";
			// 
			// txtUnlockKey
			// 
			this.txtUnlockKey.Location = new System.Drawing.Point(12, 112);
			this.txtUnlockKey.Size = new System.Drawing.Size(216, 21);
			// 
			// lblActivationKey
			// 
			this.lblActivationKey.Location = new System.Drawing.Point(12, 140);
			this.lblActivationKey.Size = new System.Drawing.Size(216, 16);
			this.lblActivationKey.Text = "Activation key:";
			// 
			// txtActivationKey
			// 
			this.txtActivationKey.Location = new System.Drawing.Point(12, 158);
			this.txtActivationKey.Size = new System.Drawing.Size(216, 21);
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(12, 190);
			this.cmdOK.Size = new System.Drawing.Size(73, 20);
			this.cmdOK.Text = "OK";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(100, 190);
			this.cmdCancel.Size = new System.Drawing.Size(73, 20);
			this.cmdCancel.Text = "Cancel";
			// 
			// EvaluationInfoForm
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(240, 220);
			this.Controls.Add(this.lblState);
			this.Controls.Add(this.lblProductID);
			this.Controls.Add(this.txtProductID);
			this.Controls.Add(this.lblUnlockKey);
			this.Controls.Add(this.txtUnlockKey);
			this.Controls.Add(this.lblActivationKey);
			this.Controls.Add(this.txtActivationKey);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.Text = MainForm.m_sApplicationName;
			this.ResumeLayout(false);
		}
	}
}
