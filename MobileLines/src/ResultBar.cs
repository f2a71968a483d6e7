using System;
using System.Drawing;
using System.Windows.Forms;
using MobileLines.Properties;

namespace MobileLines
{
	/// <summary>
	/// A 30x180 bar showing a score: its picture on top, the name, the bar filled in proportion to
	/// (Current - Min) / (Max - Min), the score and the foot.
	/// </summary>
	public class ResultBar : System.Windows.Forms.Control
	{
		private const int TEXT_HEIGHT = 14;

		private int m_iCurrent;
		private int m_iMax;
		private int m_iMin;
		private string m_sUserName = "";
		private bool m_bWasChampion;

		public ResultBar()
		{
			this.Size = new Size(30, 180);
		}

		public int Current
		{
			get
			{
				return m_iCurrent;
			}
			set
			{
				m_iCurrent = value;
				this.Invalidate();
			}
		}

		public int Max
		{
			get
			{
				return m_iMax;
			}
			set
			{
				m_iMax = value;
				this.Invalidate();
			}
		}

		public int Min
		{
			get
			{
				return m_iMin;
			}
			set
			{
				m_iMin = value;
				this.Invalidate();
			}
		}

		public string UserName
		{
			get
			{
				return m_sUserName;
			}
			set
			{
				m_sUserName = value;
				this.Invalidate();
			}
		}

		public bool WasChampion
		{
			get
			{
				return m_bWasChampion;
			}
			set
			{
				m_bWasChampion = value;
				this.Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The champion's bar loses its crown once the player's score has raised its Max past
			// it; the player's bar gets the crown once its score passes the best one.
			Bitmap oTop;
			if(m_bWasChampion)
			{
				oTop = (m_iCurrent >= m_iMax) ? Resources.TopChampionMobile : Resources.TopLooserMobile;
			}
			else
			{
				oTop = (m_iCurrent > m_iMax) ? Resources.TopChampionMobile : Resources.TopPretenderMobile;
			}// if champion's bar
			Bitmap oBottom = Resources.BottomMobile;
			int iBarTop = oTop.Height + TEXT_HEIGHT;
			int iBarBottom = this.Height - oBottom.Height - TEXT_HEIGHT;

			double dFilled = 0;
			if(m_iMax > m_iMin)
			{
				dFilled = Math.Min(1.0, Math.Max(0.0, (double)(m_iCurrent - m_iMin) / (m_iMax - m_iMin)));
			}
			int iFilledHeight = (int)((iBarBottom - iBarTop) * dFilled);

			e.Graphics.DrawImage(oTop, 0, 0, this.Width, oTop.Height);
			e.Graphics.DrawImage(Resources.Bar, 0, iBarBottom - iFilledHeight, this.Width, iFilledHeight);
			e.Graphics.DrawImage(oBottom, 0, this.Height - oBottom.Height, this.Width, oBottom.Height);
			using(Brush oBrush = new SolidBrush(this.ForeColor))
			{
				e.Graphics.DrawString(m_sUserName, this.Font, oBrush, 0, oTop.Height);
				e.Graphics.DrawString(m_iCurrent.ToString(), this.Font, oBrush, 0, iBarBottom);
			}
		}// OnPaint
	}
}
