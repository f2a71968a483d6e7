using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Windows.Forms;
using MobileLines.Properties;

namespace MobileLines
{
	/// <summary>
	/// One 20x20 square of the board or of the preview above it. It paints its ball by its State
	/// and tells its MainForm when it is clicked; the preview cells have no MainForm.
	/// </summary>
	public class Cell : System.Windows.Forms.Control
	{
		private const int STATIC_PICTURE = 0;
		private const int UP_PICTURE = 1;
		private const int DOWN_PICTURE = 2;

		/// <summary>
		/// The Static, Up and D pictures of each ball colour, read once.
		/// </summary>
		private static Dictionary<Color, Bitmap[]> m_Pictures;

		private Color m_BallColor = Color.Empty;
		private CellState m_State = CellState.Empty;
		private Point m_CellPoint;
		private int m_iTraceIndex;
		private bool m_bIsTipCell;
		private MainForm m_MainForm;
		/// <summary>
		/// The bounce picture that shows while the ball is Jamping: UP_PICTURE or DOWN_PICTURE.
		/// </summary>
		private int m_iJumpPicture = UP_PICTURE;

		public Cell()
		{
			this.Size = new Size(20, 20);
		}

		public Color BallColor
		{
			get
			{
				return m_BallColor;
			}
			set
			{
				m_BallColor = value;
				this.Invalidate();
			}
		}

		public CellState State
		{
			get
			{
				return m_State;
			}
			set
			{
				m_State = value;
				this.Invalidate();
			}
		}

		public Point CellPoint
		{
			get
			{
				return m_CellPoint;
			}
			set
			{
				m_CellPoint = value;
			}
		}

		public int TraceIndex
		{
			get
			{
				return m_iTraceIndex;
			}
			set
			{
				m_iTraceIndex = value;
			}
		}

		public bool IsTipCell
		{
			get
			{
				return m_bIsTipCell;
			}
			set
			{
				m_bIsTipCell = value;
			}
		}

		public MainForm MainForm
		{
			get
			{
				return m_MainForm;
			}
			set
			{
				m_MainForm = value;
			}
		}

		/// <summary>
		/// Shows the next bounce picture of a jumping ball, with a sound when the settings allow it.
		/// </summary>
		public void DrawBall()
		{
			m_iJumpPicture = (m_iJumpPicture == UP_PICTURE) ? DOWN_PICTURE : UP_PICTURE;
			this.Invalidate();
			if((m_MainForm != null) && m_MainForm.m_Settings.AllowSound)
			{
				new SoundPlayer(new MemoryStream(Resources.Skip)).Play();
			}// if sound allowed
		}// DrawBall

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if(m_MainForm != null)
			{
				m_MainForm.CellClicked(this);
			}
		}// OnClick

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle oBounds = this.ClientRectangle;
			switch(m_State)
			{
				case CellState.Static:
					e.Graphics.DrawImage(GetPictures(m_BallColor)[STATIC_PICTURE], oBounds);
					break;
				case CellState.Small:
					// The tip of where a next ball will land: its picture at half size.
					oBounds.Inflate(-oBounds.Width / 4, -oBounds.Height / 4);
					e.Graphics.DrawImage(GetPictures(m_BallColor)[STATIC_PICTURE], oBounds);
					break;
				case CellState.Jamping:
					e.Graphics.DrawImage(GetPictures(m_BallColor)[m_iJumpPicture], oBounds);
					break;
			}
		}// OnPaint

		private static Bitmap[] GetPictures(Color aColor)
		{
			if(m_Pictures == null)
			{
				m_Pictures = new Dictionary<Color, Bitmap[]>();
				m_Pictures.Add(Color.Blue, new Bitmap[] { Resources.BallBlueStatic, Resources.BallBlueUp, Resources.BallBlueD });
				m_Pictures.Add(Color.Red, new Bitmap[] { Resources.BallRedStatic, Resources.BallRedUp, Resources.BallRedD });
				m_Pictures.Add(Color.Green, new Bitmap[] { Resources.BallGreenStatic, Resources.BallGreenUp, Resources.BallGreenD });
				m_Pictures.Add(Color.Brown, new Bitmap[] { Resources.BallBrownStatic, Resources.BallBrownUp, Resources.BallBrownD });
				m_Pictures.Add(Color.Orange, new Bitmap[] { Resources.BallYellowStatic, Resources.BallYellowUp, Resources.BallYellowD });
				m_Pictures.Add(Color.BlueViolet, new Bitmap[] { Resources.BallVioletStatic, Resources.BallVioletUp, Resources.BallVioletD });
				m_Pictures.Add(Color.SkyBlue, new Bitmap[] { Resources.BallSkyBlueStatic, Resources.BallSkyBlueUp, Resources.BallSkyBlueD });
			}// if not read yet
			return m_Pictures[aColor];
		}// GetPictures
	}
}
