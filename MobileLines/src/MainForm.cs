/*
 * Runs a nine-by-nine ball game in a Windows Forms form. The player selects a ball and clicks a
 * free cell, and the ball moves only if a path of free cells connects the two. A move that
 * completes a straight run of five or more same-coloured balls clears the run and scores. Any
 * other move drops three pre-chosen balls onto the board. The constructor builds the grid and
 * validates a license; the Load handler decides from the license state whether play starts. Path
 * search, line clearing and preview placement all share m_pnlGameField, m_oActiveCell and
 * m_NextColor, and scores persist in LinesRes.xml beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Xml;
using Cylarel.Licensing.Mobile;
using Cylarel.Licensing.Mobile.ComponentModel;

namespace MobileLines
{
	/// <summary>
	/// Names MobileLicenseProvider as the form's license provider; the form itself is passed to
	/// LicenseManager.Validate as the ILicenseKeyProvider.
	/// </summary>
	[LicenseProvider(typeof(MobileLicenseProvider))]

	public class MainForm : System.Windows.Forms.Form, ILicenseKeyProvider
	{
		/// <summary>
		/// Also used as the caption of the invalid-license message box.
		/// </summary>
		internal static string m_sApplicationName = "Mobile Lines";
		/// <summary>
		/// Side length of the square board, giving 81 cells.
		/// </summary>
		private const int FIELD_SIZE = 9;
		/// <summary>
		/// TraceIndex marker for occupied cells during path search; it is above any distance the
		/// search can assign, since distances start at 1 and cannot exceed the 81 cells.
		/// </summary>
		private const int FILLED_CELL = 82;
		/// <summary>
		/// TraceIndex marker for cells on a found path; being above FILLED_CELL, it survives
		/// CalcTrace's reset of every index below FILLED_CELL.
		/// </summary>
		private const int TRACE_CELL = 83;
		/// <summary>
		/// Number of balls seeded on a new board, and also the minimum run length DestroyLine
		/// clears.
		/// </summary>
		private const int START_BALL_NUMBER = 5;
		/// <summary>
		/// Size of the results table, and also the ball count above which CellClicked switches to
		/// its per-ball bonus formula.
		/// </summary>
		private const int MAX_RECORDS = 10;

		/// <summary>
		/// Indexed [row, column]; each cell's CellPoint holds the same pair, with X as the row and
		/// Y as the column.
		/// </summary>
		private Cell[,] m_pnlGameField = new Cell[FIELD_SIZE, FIELD_SIZE];
		/// <summary>
		/// Preview slots for the next three balls; CellPoint holds each slot's target board
		/// position, and State Empty means the slot has no pending ball.
		/// </summary>
		private Cell[] m_NextColor = new Cell[3];
		internal Settings m_Settings;
		/// <summary>
		/// Currently selected ball, or null when nothing is selected; CalcTrace and MoveBall
		/// require it to be set.
		/// </summary>
		private Cell m_oActiveCell;
		/// <summary>
		/// Animation timer state saved by MainForm_Deactivate and restored by MainForm_GotFocus.
		/// </summary>
		private bool m_bJumpingEnabled;


		private Color[] m_BallColors = { Color.Blue, Color.Red, Color.Green, Color.Brown, Color.Orange, Color.BlueViolet, Color.SkyBlue };

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Panel pnlBot;
		private System.Windows.Forms.Panel pnlLeft;
		private ResultBar m_Champion;
		private System.Windows.Forms.Panel pnlRight;
		private System.Windows.Forms.Panel pnlC;
		private ResultBar m_Pretender;
		private Cell m_Cell1;
		private Cell m_Cell3;
		private Cell m_Cell2;
		private System.Windows.Forms.Button cmdBestResults;
		private System.Windows.Forms.Button cmdRestart;
		/// <summary>
		/// Fires every 200 ms to redraw the selected ball.
		/// </summary>
		private System.Windows.Forms.Timer m_JampingTimer;
		private System.Windows.Forms.Button cmdShowSettings;
		/// <summary>
		/// Drives the delayed evaluation re-check in m_EvalTimer_Tick.
		/// </summary>
		private System.Windows.Forms.Timer m_EvalTimer;

		private Cylarel.Licensing.Mobile.License m_License;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The four axes through a cell that DestroyLine checks for runs.
		/// </summary>
		private enum Direction
		{
			Horizontal = 0,
			Vertical = 1,
			LeftDiagonal = 2,
			RightDiagonal = 3
		};

		/// <summary>
		/// InitializeComponent must run first, because the grid loop adds cells to pnlC and the
		/// preview array takes m_Cell1 to m_Cell3, all of which it creates.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// License uses this function to get relevant fields from the Assembly Attributes
			// There must be the same fields in Cylarel License Manager for correct validation Key
			m_License = LicenseManager.Validate(typeof(MainForm), this);

			// These lines allow you to extract your crypto provider and public key from
			// the assembly manifest instead of having them linked to the license provider
			// assembly.
			m_License.CallingAssembly = Assembly.GetCallingAssembly();
			m_License.LicensedAssembly = Assembly.GetExecutingAssembly();

			// Created before the Load handler runs, since GenerateNextColors reads ShowTip.
			m_Settings = new Settings();

			// Builds 81 cells of 20 by 20 pixels, filling the 180 by 180 area of pnlC; the row
			// index drives Top and the column index drives Left.
			for(int ii = 0; ii < FIELD_SIZE; ii++)
			{
				for(int jj = 0; jj < FIELD_SIZE; jj++)
				{
					m_pnlGameField[ii, jj] = new Cell();
					m_pnlGameField[ii, jj].Width = 20;
					m_pnlGameField[ii, jj].Height = 20;
					m_pnlGameField[ii, jj].Left = jj * 20;
					m_pnlGameField[ii, jj].Top = ii * 20;
					this.pnlC.Controls.Add(m_pnlGameField[ii, jj]);
					// CellClicked and the path search rely on this (row, column) pair to find the
					// cell again in m_pnlGameField.
					m_pnlGameField[ii, jj].CellPoint = new Point(ii, jj);
					// Gives each cell a reference to this form, which exposes CellClicked as
					// internal.
					m_pnlGameField[ii,jj].MainForm = this;
				}
			}// for

			// Preview slot order matters only for the order in which balls are dropped in
			// CellClicked.
			m_NextColor[0] = m_Cell1;
			m_NextColor[1] = m_Cell2;
			m_NextColor[2] = m_Cell3;
		}// Constructor

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// An expired license ends the program unless the dialog is confirmed with both keys
			// filled in; the keys are then applied, and the validity check below decides.
			if(m_License.IsExpired)
			{// check evaluation
				EvaluationInfoForm oForm = new EvaluationInfoForm();
				oForm.License = m_License;
				if(oForm.ShowDialog() == DialogResult.OK)
				{
					// Whitespace-only keys count as missing.
					if((oForm.UnlockKey.Trim() == string.Empty) || (oForm.ActivationKey.Trim() == string.Empty))
					{
						Application.Exit();
						return;
					}// if crypto keys
					m_License.UnlockKey = oForm.UnlockKey;
					m_License.ActivationKey = oForm.ActivationKey;
				}// if ShowDialog == OK
				else
				{
					Application.Exit();
					return;
				}// else ShowDialog == OK
			}// if expired

			// For an evaluation license, cancelling or leaving a key blank still lets play start,
			// but it arms the evaluation timer.
			if(m_License.IsEvaluation)
			{
				EvaluationInfoForm oForm = new EvaluationInfoForm();
				oForm.License = m_License;
				if(oForm.ShowDialog() == DialogResult.OK)
				{
					if((oForm.UnlockKey.Trim() == string.Empty) || (oForm.ActivationKey.Trim() == string.Empty))
					{
						// 1,200,000 ms is 20 minutes before m_EvalTimer_Tick asks again.
						m_EvalTimer.Interval = 1200000;
						m_EvalTimer.Enabled = true;
					}
					else
					{
						m_License.UnlockKey = oForm.UnlockKey;
						m_License.ActivationKey = oForm.ActivationKey;
					}// if crypto keys
				}
				else
				{// if ShowDialog == OK
					m_EvalTimer.Interval = 1200000;
					m_EvalTimer.Enabled = true;
				}// else ShowDialog == OK
			}

			// The game is set up only for a valid license; otherwise the validator's message is
			// shown and the program exits.
			if(m_License.IsValid)
			{
				this.InitGameField();
			}
			else
			{
				MessageBox.Show(("Your License isn't valid.\n" + m_License.IllegalValidator),m_sApplicationName,MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1);
				
				Application.Exit();
			}
			return;
		}// MainForm_Load

		/// <summary>
		/// Picks colours and distinct target cells for the three preview slots from the cells that
		/// are Empty now. If fewer than three cells are free, the extra slots are set Empty, so
		/// CellClicked drops nothing for them.
		/// </summary>
		private void GenerateNextColors()
		{
			List<Point> oFreeCells = GetEmptyCells();
			int iFreeCount = oFreeCells.Count;
			Random rnd = new Random();
			int iIndex;

			for(int ii = 0; ii < 3; ii++)
			{
				if(ii < iFreeCount)
				{
					// Colours are chosen independently, so two slots may share a colour.
					iIndex = rnd.Next(m_BallColors.Length);
					m_NextColor[ii].BallColor = m_BallColors[iIndex];
					m_NextColor[ii].State = CellState.Static;
					iIndex = rnd.Next(oFreeCells.Count);
					m_NextColor[ii].CellPoint = oFreeCells[iIndex];
					// With tips on, the target cell shows a small ball in state Small, which path
					// search and CellClicked still treat as free.
					if(m_Settings.ShowTip)
					{
						m_pnlGameField[m_NextColor[ii].CellPoint.X, m_NextColor[ii].CellPoint.Y].BallColor = m_NextColor[ii].BallColor;
						m_pnlGameField[m_NextColor[ii].CellPoint.X, m_NextColor[ii].CellPoint.Y].State = CellState.Small;
					}
					// Removing the chosen point keeps two slots from targeting the same cell.
					oFreeCells.RemoveAt(iIndex);
				}
				else
				{
					m_NextColor[ii].State = CellState.Empty;
				}
			}// for
		}// GenerateNextColors

		/// <summary>
		/// Collects the points whose State is exactly Empty, in row-major order; cells holding a
		/// Small tip are excluded.
		/// </summary>
		private List<Point> GetEmptyCells()
		{
			List<Point> oFreeCells = new List<Point>();
			for(int ii = 0; ii < FIELD_SIZE; ii++)
			{
				for(int jj = 0; jj < FIELD_SIZE; jj++)
				{
					if(m_pnlGameField[ii, jj].State == CellState.Empty)
					{
						oFreeCells.Add(new Point(ii, jj));
					}
					
				}//for
			}
			return oFreeCells;
		}

		/// <summary>
		/// Resets the board to a new game: stops the animation, empties every cell, and seeds five
		/// balls in distinct random cells. It then clears the selection, reloads the champion, and
		/// chooses the first preview balls.
		/// </summary>
		private void InitGameField()
		{
			m_JampingTimer.Enabled = false;
			
			int ii, jj;
			// clear the game field
			for(ii = 0; ii < FIELD_SIZE; ii++)
			{
				for(jj = 0; jj < FIELD_SIZE; jj++)
				{
					m_pnlGameField[ii, jj].State = CellState.Empty;
				}
			}


			List<Point> oFreeCells = GetEmptyCells();
			Random rnd = new Random();
			int iIndex;

			for(ii = 0; ii < START_BALL_NUMBER; ii++)
			{
				// Each pick is removed from the free list, so no two seeded balls share a cell.
				iIndex = rnd.Next(oFreeCells.Count);
				Point pTmp = oFreeCells[iIndex];
				oFreeCells.RemoveAt(iIndex);
				
				iIndex = rnd.Next(m_BallColors.Length);
				
				m_pnlGameField[pTmp.X, pTmp.Y].BallColor = m_BallColors[iIndex];
				m_pnlGameField[pTmp.X, pTmp.Y].State = CellState.Static;
			}// for
			
			m_oActiveCell = null;
			// Must run before the next line, which copies the champion's score into the current
			// player's Max.
			ReadBestResult();
			m_Pretender.Max = m_Champion.Current;
			m_Pretender.Current = 0;

			// generate next color points
			this.GenerateNextColors();

		}// InitGameField

		/// <summary>
		/// Loads the results file, or builds an in-memory default with one entry of 100 points if
		/// the file is absent. It returns the entries sorted by descending score without saving
		/// them.
		/// </summary>
		private XmlDocument ReadResultList()
		{
			string sXmlFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "LinesRes.xml");
			XmlDocument oXmlDoc = new XmlDocument();
			// With no resolver, loading does not fetch external resources referenced by the file.
			oXmlDoc.XmlResolver = null;
			XmlElement oResultsElement;
			if(File.Exists(sXmlFileName))
			{
				oXmlDoc.Load(sXmlFileName);
			}
			else
			{
				oXmlDoc.AppendChild(oXmlDoc.CreateElement("Results"));
				oResultsElement = (XmlElement) oXmlDoc.DocumentElement.AppendChild(oXmlDoc.CreateElement("Result"));
				oResultsElement.SetAttribute("Name", "Best");
				oResultsElement.SetAttribute("Score", "100");
			}// if file exists

			// Sorts in place by exchanging Name and Score attributes between elements: each
			// element is compared with every later sibling and takes the larger score. For
			// example, 50, 120, 80 becomes 120, 50, 80 and then 120, 80, 50. Every child must be
			// an element with an integer Score, otherwise the cast or int.Parse throws.
			foreach(XmlElement oXmlRes in oXmlDoc.DocumentElement.ChildNodes)
			{
				for(XmlElement oNextRes = (XmlElement) (oXmlRes.NextSibling); oNextRes != null; oNextRes = (XmlElement)(oNextRes.NextSibling))
				{
					// Re-read on each inner step because a swap may have just changed this
					// element's score.
					int iScore = int.Parse(oXmlRes.GetAttribute("Score"));
					int iScore2 = int.Parse(oNextRes.GetAttribute("Score"));
					if(iScore < iScore2)
					{
						string sTmp = oNextRes.GetAttribute("Name");
						oNextRes.SetAttribute("Name", oXmlRes.GetAttribute("Name"));
						oXmlRes.SetAttribute("Name", sTmp);
						oNextRes.SetAttribute("Score", iScore.ToString());
						oXmlRes.SetAttribute("Score", iScore2.ToString());
					}// if iScore < iScore2
				}// for i
			}// foreach XmlElement

			return oXmlDoc;
		}// ReadResultList

		/// <summary>
		/// After the sort, the first child holds the top score; this needs at least one Result
		/// element.
		/// </summary>
		private void ReadBestResult()
		{
			XmlDocument oXmlDoc = ReadResultList();

			XmlElement oChampionResult = (XmlElement) oXmlDoc.DocumentElement.ChildNodes[0];
			m_Champion.UserName = oChampionResult.GetAttribute("Name");
			m_Champion.Max = int.Parse(oChampionResult.GetAttribute("Score"));
			m_Champion.Current = int.Parse(oChampionResult.GetAttribute("Score"));
		}// ReadBestResult

		/// <summary>
		/// Records the current score if it ranks within the table, then saves the file and updates
		/// the champion bar if the score beat it.
		/// </summary>
		private void Write()
		{
			XmlDocument oXmlDoc = ReadResultList();

			int iMorePts = 0;
			int iScore;
			foreach(XmlElement oXmlRes in oXmlDoc.DocumentElement.ChildNodes)
			{
				iScore = int.Parse(oXmlRes.GetAttribute("Score"));
				// Only strictly higher scores count, so a score equal to the tenth entry still
				// qualifies.
				if(iScore > m_Pretender.Current)
				{
					iMorePts++;
				}
			}//foreach XmlElement

			// Example: a full table with nine higher scores gives 9, which is below 10, so the
			// score enters.
			if(iMorePts < MAX_RECORDS)
			{
				if(oXmlDoc.DocumentElement.ChildNodes.Count >= MAX_RECORDS)
				{
					// After sorting, the child at index 9 is the tenth-best entry, and it gives
					// way to the new one; only one element is removed.
					oXmlDoc.DocumentElement.RemoveChild(oXmlDoc.DocumentElement.ChildNodes[MAX_RECORDS - 1]);
				}// if more than MAX
				EnterNameForm oEnterNameForm = new EnterNameForm();
				oEnterNameForm.ShowDialog();
				
				// Appended at the end rather than at its rank; the next ReadResultList call puts
				// it in order.
				XmlElement oNewXmlRes = (XmlElement)oXmlDoc.DocumentElement.AppendChild(oXmlDoc.CreateElement("Result"));
				oNewXmlRes.SetAttribute("Name", oEnterNameForm.UserName);
				oNewXmlRes.SetAttribute("Score", m_Pretender.Current.ToString());
				string sXmlFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "LinesRes.xml");
				oXmlDoc.Save(sXmlFileName);

				if(m_Pretender.Current > m_Champion.Current)
				{
					m_Champion.Current = m_Pretender.Current;
					m_Champion.UserName = oEnterNameForm.UserName;
				}// if pretended won
			}// if iMorePts < MAX_RECORDS 
		}// Write

		private void cmdRestart_Click(object sender, System.EventArgs e)
		{
			this.InitGameField();
		}// cmdRestart

		/// <summary>
		/// this method handle clicks on cell.
		/// </summary>
		/// <param name="aoCell">cell pressed.</param>
		internal void CellClicked(Cell aoCell)
		{
			// Clicking a ball selects it; any earlier selection returns to Static before the new
			// one starts bouncing.
			if(aoCell.State == CellState.Static)
			{// if the cell clicked is a ball
				if(m_oActiveCell != null)
				{// if some cell to move is selected
					// reset the cell to nomal state
					m_JampingTimer.Enabled = false;
					m_oActiveCell.State = CellState.Static;
				}// if some cell to move is selected
				// setup move cell on the selected cell
				m_oActiveCell = aoCell;
				// change state of the selected cell
				m_oActiveCell.State = CellState.Jamping;
				m_JampingTimer.Enabled = true;
			}// if the cell clicked is a ball
			else
			{
				// A Jamping cell, which is the selected ball, matches neither branch, so clicking
				// it again does nothing.
				if((aoCell.State == CellState.Empty) || (aoCell.State == CellState.Small))
				{
					// the cell clicked is empty
					if((m_oActiveCell != null) && this.CalcTrace(aoCell.CellPoint))
					{
						// Reached only with a selection and a found path; the && order keeps
						// CalcTrace from running with a null m_oActiveCell, which it dereferences.
						m_JampingTimer.Enabled = false;
						// move the ball
						this.MoveBall(aoCell.CellPoint);
						m_oActiveCell = null;
						
						int iBallsDeleted;
						// A move that clears a line scores, and no new balls drop this turn.
						if((iBallsDeleted = DestroyLine(aoCell.CellPoint)) != 0)
						{
							// Points per count: 5→10, 6→12, 7→18, 8→28, 9→42, 10→60. The count
							// adds up every qualifying direction, so a cross of two five-ball runs
							// reports 10 even though 9 balls are cleared.
							switch (iBallsDeleted)
							{
								case 5: m_Pretender.Current = m_Pretender.Current + 10;
									break;
								case 6: m_Pretender.Current = m_Pretender.Current + 12;
									break;
								case 7: m_Pretender.Current = m_Pretender.Current + 18;
									break;
								case 8: m_Pretender.Current = m_Pretender.Current + 28;
									break;
								case 9: m_Pretender.Current = m_Pretender.Current + 42;
									break;
								case 10: m_Pretender.Current = m_Pretender.Current + 60;
									break;
							}

							// Beyond 10, the score is 60 plus 18 per extra ball; for example, 12
							// balls adds 60 + 36 = 96.
							if(iBallsDeleted > MAX_RECORDS)
							{
								m_Pretender.Current = m_Pretender.Current + 60 + 18 * (iBallsDeleted - MAX_RECORDS);
							}
							// Raises the champion bar's Max once the current score passes it.
							if(m_Pretender.Current > m_Champion.Max)
								m_Champion.Max = m_Pretender.Current;

						}
						else
						{
							// generate new balls
							Cell oC;
							int ii;
							// Drops each pending preview ball at its planned cell, or at a random
							// Empty cell if the player moved a ball there.
							for(ii = 0; ii < 3; ii++)
							{
								if(m_NextColor[ii].State != CellState.Empty)
								{
									Point pTmp = m_NextColor[ii].CellPoint;
									oC = m_pnlGameField[pTmp.X, pTmp.Y];
									if((oC.State != CellState.Empty) && (oC.State != CellState.Small))
									{
										// GetEmptyCells skips Small tip cells, so the replacement
										// does not land on another slot's shown tip.
										List<Point> oFreeCells = GetEmptyCells();
										Random rnd = new Random();
										int iIndex;
										iIndex = rnd.Next(oFreeCells.Count);
										Point pTmp1 = oFreeCells[iIndex];
										
										oC = m_pnlGameField[pTmp1.X, pTmp1.Y];
									}
									// Each dropped ball is then passed to DestroyLine, so a run it
									// completes is cleared, but the returned count is discarded
									// and earns no points.
									oC.BallColor = m_NextColor[ii].BallColor;
									oC.State = CellState.Static;
									// destroy line
									DestroyLine(oC.CellPoint);
								}
							}
							List<Point> oFreeCells2 = GetEmptyCells();
							// The game ends when no Empty cell remains after the drop; the score
							// is recorded before the restart prompt.
							if(oFreeCells2.Count == 0)
							{
								// end of the game
								Write();
								if(MessageBox.Show("Game over. Start new game?", "Lines", 
									MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
								{
									InitGameField();
								}
								else
								{
									Application.Exit();
								}
							}// if no free cells => the end of the game
							else
							{
								GenerateNextColors();
							}
						}// if DestroyLine
					}// if some cell to move is selected
				}// if state == Empty
			}// else if state == Static
		}// CellClicked

		/// <summary>
		/// Finds whether the selected ball can reach apToPoint through free cells. Free cells start
		/// at 0 and occupied cells, including the selected ball, at FILLED_CELL. The selected ball
		/// is then reset to 1 as the search origin, and TracePoint labels distances outward.
		/// </summary>
		private bool CalcTrace(Point apToPoint)
		{
			int ii, jj;
			for(ii = 0; ii < FIELD_SIZE; ii++)
			{
				for(jj = 0; jj < FIELD_SIZE; jj++)
				{
					if((m_pnlGameField[ii, jj].State == CellState.Empty) ||
						(m_pnlGameField[ii, jj].State == CellState.Small))
					{
						m_pnlGameField[ii, jj].TraceIndex = 0;
					}
					else
					{
						m_pnlGameField[ii,jj].TraceIndex = FILLED_CELL;
					}
				}// for j
			}// for i

			m_oActiveCell.TraceIndex = 1;
			bool bTraceFound;
			if(bTraceFound = this.TracePoint(m_oActiveCell.CellPoint, apToPoint))
			{
				for(ii = 0; ii < FIELD_SIZE; ii++)
				{
					for(jj = 0; jj < FIELD_SIZE; jj++)
					{
						// On success, all non-path labels are cleared, leaving only TRACE_CELL and
						// FILLED_CELL; after a failure the labels are left as they are and get
						// rebuilt on the next call.
						if(m_pnlGameField[ii, jj].TraceIndex < FILLED_CELL)
						{
							m_pnlGameField[ii,jj].TraceIndex = 0;
						}// if the cell not filled
					}// for j
				}// for i
			}// if the way found
			return bTraceFound;
		}// CalcTrace

		/// <summary>
		/// Depth-first search driven by distance labels. If the target is an orthogonal neighbour,
		/// the target and this cell are marked TRACE_CELL and true is returned. Otherwise each
		/// in-bounds neighbour gets this cell's distance plus one if it is unlabelled or holds a
		/// larger distance. NextTrace then recurses only into neighbours one step further out.
		/// Example: from (0,0) to (0,2) with (0,1) free, (0,1) gets 2, the recursion into it finds
		/// (0,2) adjacent, and all three cells become TRACE_CELL.
		/// </summary>
		private bool TracePoint(Point apFromPoint, Point apToPoint)
		{
			bool bWay = false;

			if(((apFromPoint.X - 1) == apToPoint.X) && (apFromPoint.Y == apToPoint.Y)
				|| ((apFromPoint.X == apToPoint.X) && (apFromPoint.Y - 1) == apToPoint.Y)
				|| ((apFromPoint.X + 1) == apToPoint.X) && (apFromPoint.Y == apToPoint.Y)
				|| (apFromPoint.X == apToPoint.X) && ((apFromPoint.Y + 1) == apToPoint.Y))
			{
				bWay = true;
				if(((apFromPoint.X - 1) == apToPoint.X) && (apFromPoint.Y == apToPoint.Y))
				{
					m_pnlGameField[apFromPoint.X - 1, apFromPoint.Y].TraceIndex = TRACE_CELL;
				}
				if(((apFromPoint.X) == apToPoint.X) && (apFromPoint.Y - 1 == apToPoint.Y))
				{
					m_pnlGameField[apFromPoint.X, apFromPoint.Y - 1].TraceIndex = TRACE_CELL;
				}
				if((apFromPoint.X + 1 == apToPoint.X) && (apFromPoint.Y == apToPoint.Y))
				{
					m_pnlGameField[apFromPoint.X + 1, apFromPoint.Y].TraceIndex = TRACE_CELL;
				}
				if((apFromPoint.X == apToPoint.X) && (apFromPoint.Y + 1 == apToPoint.Y))
				{
					m_pnlGameField[apFromPoint.X,apFromPoint.Y + 1].TraceIndex = TRACE_CELL;
				}
				m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex = TRACE_CELL;

			}
			else
			{// not the final point
				if(apFromPoint.X - 1 >= 0)
				{
					// The larger-than test lets a shorter route relabel a cell first reached by a
					// longer detour; the FILLED_CELL test keeps occupied cells impassable.
					if((m_pnlGameField[apFromPoint.X-1, apFromPoint.Y].TraceIndex == 0) ||
						((m_pnlGameField[apFromPoint.X-1, apFromPoint.Y].TraceIndex > (m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1))
						&& (m_pnlGameField[apFromPoint.X-1, apFromPoint.Y].TraceIndex != FILLED_CELL)))
					{
						m_pnlGameField[apFromPoint.X-1, apFromPoint.Y].TraceIndex = (m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1);
					}// if
				}
				if(apFromPoint.Y - 1 >= 0)
				{
					if((m_pnlGameField[apFromPoint.X, apFromPoint.Y-1].TraceIndex == 0) ||
						((m_pnlGameField[apFromPoint.X, apFromPoint.Y - 1].TraceIndex > (m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1))
						&& (m_pnlGameField[apFromPoint.X, apFromPoint.Y - 1].TraceIndex != FILLED_CELL)))
					{
						m_pnlGameField[apFromPoint.X, apFromPoint.Y - 1].TraceIndex =(m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1);
					}// if
				}// if y - 1 > 0
				if(apFromPoint.X + 1 < FIELD_SIZE)
				{
					if((m_pnlGameField[apFromPoint.X + 1, apFromPoint.Y].TraceIndex == 0) ||
						((m_pnlGameField[apFromPoint.X + 1, apFromPoint.Y].TraceIndex > (m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1))
						&& (m_pnlGameField[apFromPoint.X + 1, apFromPoint.Y].TraceIndex != FILLED_CELL)))
					{
						m_pnlGameField[apFromPoint.X + 1, apFromPoint.Y].TraceIndex = (m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1);
					}// if
				}// if x + 1 < FIELD_SIZE
				if(apFromPoint.Y + 1 < FIELD_SIZE)
				{
					if((m_pnlGameField[apFromPoint.X, apFromPoint.Y + 1].TraceIndex == 0) ||
						((m_pnlGameField[apFromPoint.X, apFromPoint.Y + 1].TraceIndex > (m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1))
						&& (m_pnlGameField[apFromPoint.X, apFromPoint.Y + 1].TraceIndex != FILLED_CELL)))
					{
						m_pnlGameField[apFromPoint.X, apFromPoint.Y + 1].TraceIndex = (m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1);
					}// if
				}// if y + 1 < FIELD_SIZE
				// Neighbours are tried in the order Y-1, Y+1, X+1, X-1, and the first branch that
				// succeeds wins, so the path found depends on this order.
				bWay = this.NextTrace(apFromPoint, - 1, 0, - 1, - 1, apToPoint);
				if(!bWay)
				{
					bWay = this.NextTrace(apFromPoint, 1, 0, FIELD_SIZE, - 1, apToPoint);
				}
				if(!bWay)
				{
					bWay = this.NextTrace(apFromPoint, 0, 1, - 1, FIELD_SIZE, apToPoint);
				}
				if(!bWay)
				{
					bWay = this.NextTrace(apFromPoint, 0, - 1, - 1, - 1, apToPoint);
				}
				if(bWay)
				{
					// Marks each cell on the unwinding success path, building the trace back to
					// the origin.
					m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex = (TRACE_CELL);
				}
			}// else if final point
			return(bWay);
		}// TracePoint

		/// <summary>
		/// Steps one cell by (incX, incY), with Y arguments before X, unless that coordinate would
		/// equal its bound. It recurses only into a cell whose label is exactly one more than the
		/// current cell's and below FILLED_CELL.
		/// </summary>
		private bool NextTrace(Point apFromPoint, int incY, int incX, int bndY, int bndX, Point apToPoint)
		{
			bool bWay = false;
			if(((apFromPoint.Y + incY) != bndY) && ((apFromPoint.X + incX) !=  bndX) &&
				((m_pnlGameField[apFromPoint.X + incX, apFromPoint.Y + incY].TraceIndex) ==
				(m_pnlGameField[apFromPoint.X, apFromPoint.Y].TraceIndex + 1)) &&
				(m_pnlGameField[apFromPoint.X + incX, apFromPoint.Y + incY].TraceIndex < FILLED_CELL))
			{
				bWay = this.TracePoint(new Point(apFromPoint.X + incX, apFromPoint.Y + incY), apToPoint);
			}
			return bWay;
		}

		/// <summary>
		/// Copies the selected ball's colour to the target and empties the source; the source keeps
		/// its old colour value, but later checks look at State.
		/// </summary>
		private void MoveBall(Point apToPoint)
		{
			m_pnlGameField[apToPoint.X, apToPoint.Y].BallColor = m_oActiveCell.BallColor;
			m_pnlGameField[apToPoint.X, apToPoint.Y].State = CellState.Static;
			m_oActiveCell.State = CellState.Empty;
		}

		/// <summary>
		/// Counts same-coloured Static balls in the run through apCurPoint along (incX, incY). Both
		/// loops count the start cell, hence the decrement. Example: a ball with two matches ahead
		/// and one behind gives 3 - 1 + 2 = 4. A start cell that is not Static yields -1.
		/// </summary>
		private int CalcColor(Point apCurPoint, int incY, int incX)
		{
			int iLineCount = 0, ii;
			Color cColor = m_pnlGameField[apCurPoint.X, apCurPoint.Y].BallColor;
			for(ii = 0;
				((apCurPoint.X + ii * incX) < FIELD_SIZE) && ((apCurPoint.Y + ii * incY) < FIELD_SIZE) && 
				((apCurPoint.X + ii * incX) >= 0) && ((apCurPoint.Y + ii * incY) >= 0); ii++)
			{
				Cell oC = m_pnlGameField[apCurPoint.X + ii * incX, apCurPoint.Y + ii * incY];
				if((oC.BallColor != cColor) || (oC.State != CellState.Static))
				{
					break;
				}
				iLineCount++;
			}// for
			iLineCount--;
			for(ii = 0;
				((apCurPoint.X - ii * incX) < FIELD_SIZE) && ((apCurPoint.Y - ii * incY) < FIELD_SIZE) && 
				((apCurPoint.X - ii * incX) >= 0) && ((apCurPoint.Y - ii * incY) >= 0); ii++)
			{
				Cell oC = m_pnlGameField[apCurPoint.X - ii * incX, apCurPoint.Y - ii * incY];
				if((oC.BallColor != cColor) || (oC.State != CellState.Static))
				{
					break;
				}
				iLineCount++;
			}// for
			return iLineCount;
		}// CalcColor

		/// <summary>
		/// Horizontal steps X, which is the row index set in the constructor, and Vertical steps Y;
		/// the two diagonals step both coordinates, together or in opposition.
		/// </summary>
		private int ColorInLine(Point apCurPoint, Direction aeDirection)
		{
			int iColorsFound = 0;
			switch (aeDirection)
			{
				case Direction.Horizontal: 
					iColorsFound = CalcColor(apCurPoint, 0, 1);
					break;
				case Direction.Vertical: 
					iColorsFound = CalcColor(apCurPoint, 1, 0);
					break;
				case Direction.LeftDiagonal: 
					iColorsFound = CalcColor(apCurPoint, 1, 1); 
					break;
				case Direction.RightDiagonal: 
					iColorsFound = CalcColor(apCurPoint, 1, - 1);
					break;
			}
			return iColorsFound;
		}// ColorInLine

		/// <summary>
		/// Empties the matching run on both sides, starting one step out, and empties the centre
		/// last. Later calls work without the centre because they match against the aColor passed
		/// in.
		/// </summary>
		private void DeleteLine(Point apCurPoint, int incY, int incX, Color aColor)
		{
			int ii;
			for(ii = 1;
				((apCurPoint.X + ii * incX) < FIELD_SIZE) && ((apCurPoint.Y + ii * incY) < FIELD_SIZE) && 
				((apCurPoint.X + ii * incX) >= 0) && ((apCurPoint.Y + ii * incY) >= 0); ii++)
			{
				Cell oC = m_pnlGameField[apCurPoint.X + ii * incX, apCurPoint.Y + ii * incY];
				if((oC.BallColor != aColor) || (oC.State != CellState.Static))
				{
					break;
				}
				oC.State = CellState.Empty;
			}// for

			for(ii = 1;
				((apCurPoint.X - ii * incX) < FIELD_SIZE) && ((apCurPoint.Y - ii * incY) < FIELD_SIZE) && 
				((apCurPoint.X - ii * incX) >= 0) && ((apCurPoint.Y - ii * incY) >= 0); ii++)
			{
				Cell oC = m_pnlGameField[apCurPoint.X - ii * incX, apCurPoint.Y - ii * incY];
				if((oC.BallColor != aColor) || (oC.State != CellState.Static))
				{
					break;
				}
				oC.State = CellState.Empty;
			}// for

			m_pnlGameField[apCurPoint.X, apCurPoint.Y].State = CellState.Empty;
		}// DeleteLine

		/// <summary>
		///  Calculate balls in line
		/// </summary>
		/// <param name="apCurPoint"></param>
		/// <returns>0 if no line, or number of balls in a line</returns>
		private int DestroyLine(Point apCurPoint)
		{
			int iVertical, iHorizontal, iLeft, iRight;
			int iBallsDeleted = 0;
			Color cColor = m_pnlGameField[apCurPoint.X,	apCurPoint.Y].BallColor;
			iHorizontal = this.ColorInLine(apCurPoint, Direction.Horizontal);
			iVertical = this.ColorInLine(apCurPoint, Direction.Vertical);
			iLeft = this.ColorInLine(apCurPoint, Direction.LeftDiagonal);
			iRight = this.ColorInLine(apCurPoint, Direction.RightDiagonal);


			if(iHorizontal >= START_BALL_NUMBER)
			{
				DeleteLine(apCurPoint, 0, 1, cColor);
				iBallsDeleted = iBallsDeleted + iHorizontal;
			}
			if(iVertical >= START_BALL_NUMBER)
			{
				DeleteLine(apCurPoint, 1, 0, cColor);
				iBallsDeleted = iBallsDeleted + iVertical;
			}
			if(iLeft >= START_BALL_NUMBER)
			{
				DeleteLine(apCurPoint, 1, 1, cColor);
				iBallsDeleted = iBallsDeleted + iLeft;
			}
			if(iRight >= START_BALL_NUMBER)
			{
				DeleteLine(apCurPoint, 1, - 1, cColor);
				iBallsDeleted = iBallsDeleted + iRight;
			}
			return iBallsDeleted;
		}// iDestroyLine

		/// <summary>
		/// Redraws the selected ball on each 200 ms tick while it is Jamping; the timer is
		/// re-enabled afterwards, so it keeps running even when there is no selection.
		/// </summary>
		private void m_JampingTimer_Tick(object sender, System.EventArgs e)
		{
			m_JampingTimer.Enabled = false;
			if((m_oActiveCell != null) && (m_oActiveCell.State == CellState.Jamping))
			{
				m_oActiveCell.DrawBall();
			}
			m_JampingTimer.Enabled = true;
		}// m_JampingTimer_Tick

		private void cmdBestResults_Click(object sender, System.EventArgs e)
		{
			BestResultForm oBestResForm = new BestResultForm();
			// Shows a freshly read and sorted copy of the results.
			oBestResForm.ResultList = ReadResultList();
			oBestResForm.ShowDialog();
		}

		private void MainForm_GotFocus(object sender, System.EventArgs e)
		{
			// Restores the state saved on deactivation; if focus arrives before any deactivation,
			// the saved value is false and the animation stays off.
			m_JampingTimer.Enabled = m_bJumpingEnabled;
		}

		private void MainForm_Deactivate(object sender, System.EventArgs e)
		{
			m_bJumpingEnabled = m_JampingTimer.Enabled;
			m_JampingTimer.Enabled = false;
		}

		private void cmdShowSettings_Click(object sender, System.EventArgs e)
		{
			SettingsForm oSettingsForm = new SettingsForm(m_Settings);
			// Settings change only on OK; a changed ShowTip takes effect when GenerateNextColors
			// next runs.
			if(oSettingsForm.ShowDialog() == DialogResult.OK)
			{
				m_Settings.AllowSound = oSettingsForm.AllowSound;
				m_Settings.ShowTip = oSettingsForm.ShowTip;
				m_Settings.Save();
			}
		}

		/// <summary>
		/// These properties supply fixed values to the licensing library through the
		/// ILicenseKeyProvider passed to LicenseManager.Validate.
		/// </summary>
		public string LicenseParameters
		{
			get
			{
				return "LICENSE_PARAMETERS_PLACEHOLDER";
			}
		}

		// The License key is needed when you check the informations
		// that the assembly manifest contains, instead of those
		// that the validator assembly contains.
		public string LicenseKey
		{
			get
			{
				return "LICENSE_KEY_PLACEHOLDER";
			}
		}

		// Allows to change the license file name
		public string LicenseFileName
		{
			get
			{
				// The default file name for the License file is <licensed class name>.lic
				// For example, the default for the class "SampleClass" is SampleClass.lic
				return "MobileLines.lic";
			}
		}

		// Bypass expiration check by setting BypassExpirationCheck to return true
		public bool BypassExpirationCheck
		{
			get
			{
				return true;
			}
		}

		public bool UseMachineKeyStore
		{
			get
			{
				return false;
			}
		}

		public int ServiceIndex
		{
			get
			{
				return 1;
			}
		}

		// License validation should ignore the external license file and require
		// the license to be embedded in the assembly.
		public bool EmbeddedOnly
		{
			get
			{
				return false;
			}
		}

		// License validation should bypass the public key signature check and only
		// check that the license key is in the assembly and contains the proper information.
		// This property will only be checked if EmbeddedOnly is True.
		public bool
			BypassSignatureForEmbedded
		{
			get
			{
				return false;
			}
		}
		// Allows to change the License Assembly
		public System.Reflection.Assembly EmbeddedLicenseAssembly
		{
			get
			{
				return null;
			}
		}
		// When evaluation period expired
		// checks that license unlocked and valid
		private void m_EvalTimer_Tick(object sender, System.EventArgs e)
		{
			// One-shot: disabled first so the prompt appears once. If the license is no longer in
			// evaluation by then, nothing happens.
			m_EvalTimer.Enabled = false;
			if(m_License.IsEvaluation)
			{
				EvaluationInfoForm oForm = new EvaluationInfoForm(); 
				oForm.License = m_License; 
				if(oForm.ShowDialog() == DialogResult.OK) 
				{ 
					if((oForm.UnlockKey.Trim() == string.Empty) || (oForm.ActivationKey.Trim() == string.Empty)) 
					{ 
						Application.Exit(); 
						return; 
					}// if crypto keys 
					m_License.UnlockKey = oForm.UnlockKey; 
					m_License.ActivationKey = oForm.ActivationKey; 
					// The entered keys must yield a valid, non-evaluation license, or the program
					// exits.
					if(!m_License.IsValid || m_License.IsEvaluation)
						Application.Exit(); 
				}// if ShowDialog == OK 
				else 
				{ 
					Application.Exit(); 
				}// else ShowDialog == OK 
			}// if evaluation

		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stops both timers so neither Tick handler runs while the form is closing.
			m_EvalTimer.Enabled = false;
			m_JampingTimer.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on an explicit dispose, not from a finalizer.
			if( disposing )
			{
				if(components != null)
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.pnlBot = new System.Windows.Forms.Panel();
			this.cmdShowSettings = new System.Windows.Forms.Button();
			this.cmdBestResults = new System.Windows.Forms.Button();
			this.cmdRestart = new System.Windows.Forms.Button();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.pnlC = new System.Windows.Forms.Panel();
			this.m_JampingTimer = new System.Windows.Forms.Timer();
			this.m_EvalTimer = new System.Windows.Forms.Timer();
			this.m_Pretender = new MobileLines.ResultBar();
			this.m_Champion = new MobileLines.ResultBar();
			this.m_Cell3 = new MobileLines.Cell();
			this.m_Cell2 = new MobileLines.Cell();
			this.m_Cell1 = new MobileLines.Cell();
			this.pnlTop.SuspendLayout();
			this.pnlBot.SuspendLayout();
			this.pnlLeft.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlTop
			// 
			this.pnlTop.Controls.Add(this.m_Cell3);
			this.pnlTop.Controls.Add(this.m_Cell2);
			this.pnlTop.Controls.Add(this.m_Cell1);
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Location = new System.Drawing.Point(0, 0);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(240, 44);
			// 
			// pnlBot
			// 
			this.pnlBot.Controls.Add(this.cmdShowSettings);
			this.pnlBot.Controls.Add(this.cmdBestResults);
			this.pnlBot.Controls.Add(this.cmdRestart);
			this.pnlBot.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBot.Location = new System.Drawing.Point(0, 224);
			this.pnlBot.Name = "pnlBot";
			this.pnlBot.Size = new System.Drawing.Size(240, 44);
			// 
			// cmdShowSettings
			// 
			this.cmdShowSettings.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.cmdShowSettings.Location = new System.Drawing.Point(164, 21);
			this.cmdShowSettings.Name = "cmdShowSettings";
			this.cmdShowSettings.Size = new System.Drawing.Size(73, 20);
			this.cmdShowSettings.TabIndex = 2;
			this.cmdShowSettings.Text = "Settings";
			this.cmdShowSettings.Click += new System.EventHandler(this.cmdShowSettings_Click);
			// 
			// cmdBestResults
			// 
			this.cmdBestResults.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.cmdBestResults.Location = new System.Drawing.Point(78, 21);
			this.cmdBestResults.Name = "cmdBestResults";
			this.cmdBestResults.Size = new System.Drawing.Size(73, 20);
			this.cmdBestResults.TabIndex = 1;
			this.cmdBestResults.Text = "Best Results";
			this.cmdBestResults.Click += new System.EventHandler(this.cmdBestResults_Click);
			// 
			// cmdRestart
			// 
			this.cmdRestart.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.cmdRestart.Location = new System.Drawing.Point(3, 21);
			this.cmdRestart.Name = "cmdRestart";
			this.cmdRestart.Size = new System.Drawing.Size(63, 20);
			this.cmdRestart.TabIndex = 0;
			this.cmdRestart.Text = "Restart";
			this.cmdRestart.Click += new System.EventHandler(this.cmdRestart_Click);
			// 
			// pnlLeft
			// 
			this.pnlLeft.Controls.Add(this.m_Champion);
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 44);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(30, 180);
			// 
			// pnlRight
			// 
			this.pnlRight.Controls.Add(this.m_Pretender);
			this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlRight.Location = new System.Drawing.Point(210, 44);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new System.Drawing.Size(30, 180);
			// 
			// pnlC
			// 
			this.pnlC.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlC.Location = new System.Drawing.Point(30, 44);
			this.pnlC.Name = "pnlC";
			this.pnlC.Size = new System.Drawing.Size(180, 180);
			// 
			// m_JampingTimer
			// 
			this.m_JampingTimer.Interval = 200;
			this.m_JampingTimer.Tick += new System.EventHandler(this.m_JampingTimer_Tick);
			// 
			// m_EvalTimer
			// 
			this.m_EvalTimer.Tick += new System.EventHandler(this.m_EvalTimer_Tick);
			// 
			// m_Pretender
			// 
			this.m_Pretender.Current = 0;
			this.m_Pretender.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_Pretender.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.m_Pretender.Location = new System.Drawing.Point(0, 0);
			this.m_Pretender.Max = 0;
			this.m_Pretender.Min = 0;
			this.m_Pretender.Name = "m_Pretender";
			this.m_Pretender.Size = new System.Drawing.Size(30, 180);
			this.m_Pretender.TabIndex = 0;
			this.m_Pretender.UserName = "Gamer";
			this.m_Pretender.WasChampion = false;
			// 
			// m_Champion
			// 
			this.m_Champion.Current = 0;
			this.m_Champion.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_Champion.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.m_Champion.Location = new System.Drawing.Point(0, 0);
			this.m_Champion.Max = 0;
			this.m_Champion.Min = 0;
			this.m_Champion.Name = "m_Champion";
			this.m_Champion.Size = new System.Drawing.Size(30, 180);
			this.m_Champion.TabIndex = 0;
			this.m_Champion.UserName = "Best";
			this.m_Champion.WasChampion = true;
			// 
			// m_Cell3
			// 
			this.m_Cell3.BallColor = System.Drawing.Color.Empty;
			this.m_Cell3.CellPoint = new System.Drawing.Point(0, 0);
			this.m_Cell3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.m_Cell3.IsTipCell = false;
			this.m_Cell3.Location = new System.Drawing.Point(137, 12);
			this.m_Cell3.Name = "m_Cell3";
			this.m_Cell3.Size = new System.Drawing.Size(20, 20);
			this.m_Cell3.TabIndex = 2;
			this.m_Cell3.TraceIndex = 0;
			// 
			// m_Cell2
			// 
			this.m_Cell2.BallColor = System.Drawing.Color.Empty;
			this.m_Cell2.CellPoint = new System.Drawing.Point(0, 0);
			this.m_Cell2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.m_Cell2.IsTipCell = false;
			this.m_Cell2.Location = new System.Drawing.Point(111, 12);
			this.m_Cell2.Name = "m_Cell2";
			this.m_Cell2.Size = new System.Drawing.Size(20, 20);
			this.m_Cell2.TabIndex = 1;
			this.m_Cell2.TraceIndex = 0;
			// 
			// m_Cell1
			// 
			this.m_Cell1.BallColor = System.Drawing.Color.Empty;
			this.m_Cell1.CellPoint = new System.Drawing.Point(0, 0);
			this.m_Cell1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.m_Cell1.IsTipCell = false;
			this.m_Cell1.Location = new System.Drawing.Point(85, 12);
			this.m_Cell1.Name = "m_Cell1";
			this.m_Cell1.Size = new System.Drawing.Size(20, 20);
			this.m_Cell1.TabIndex = 0;
			this.m_Cell1.TraceIndex = 0;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.pnlC);
			this.Controls.Add(this.pnlRight);
			this.Controls.Add(this.pnlLeft);
			this.Controls.Add(this.pnlBot);
			this.Controls.Add(this.pnlTop);
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "Mobile Lines";
			this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.GotFocus += new System.EventHandler(this.MainForm_GotFocus);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.pnlTop.ResumeLayout(false);
			this.pnlBot.ResumeLayout(false);
			this.pnlLeft.ResumeLayout(false);
			this.pnlRight.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
