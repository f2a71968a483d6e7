/*
 * Shows the saved best results in a three-column list of rank, name and score. Setting ResultList
 * refills the list from the document element's children in their order, numbering them from 1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace MobileLines
{
	/// <summary>
	/// Lists the saved results, already sorted by ReadResultList, with their rank.
	/// </summary>
	public class BestResultForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView lvResults;
		private System.Windows.Forms.Button cmdClose;
		private XmlDocument m_ResultList;

		public BestResultForm()
		{
			InitializeComponent();
		}

		public XmlDocument ResultList
		{
			get
			{
				return m_ResultList;
			}
			set
			{
				m_ResultList = value;
				// Clears first so that setting the list again does not repeat rows.
				lvResults.Items.Clear();
				int iRank = 1;
				foreach(XmlElement oXmlRes in m_ResultList.DocumentElement.ChildNodes)
				{
					lvResults.Items.Add(new ListViewItem(new string[] { iRank.ToString(), oXmlRes.GetAttribute("Name"), oXmlRes.GetAttribute("Score") }));
					iRank++;
				}// foreach XmlElement
			}
		}

		private void InitializeComponent()
		{
			this.lvResults = new System.Windows.Forms.ListView();
			this.cmdClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvResults
			// 
			this.lvResults.Columns.Add("#", 30);
			this.lvResults.Columns.Add("Name", 130);
			this.lvResults.Columns.Add("Score", 50);
			this.lvResults.Location = new System.Drawing.Point(12, 12);
			this.lvResults.Size = new System.Drawing.Size(216, 210);
			this.lvResults.View = System.Windows.Forms.View.Details;
			// 
			// cmdClose
			// 
			this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdClose.Location = new System.Drawing.Point(12, 232);
			this.cmdClose.Size = new System.Drawing.Size(73, 20);
			this.cmdClose.Text = "Close";
			// 
			// BestResultForm
			// 
			this.AcceptButton = this.cmdClose;
			this.CancelButton = this.cmdClose;
			this.ClientSize = new System.Drawing.Size(240, 262);
			this.Controls.Add(this.lvResults);
			this.Controls.Add(this.cmdClose);
			this.Text = MainForm.m_sApplicationName;
			this.ResumeLayout(false);
		}
	}
}
