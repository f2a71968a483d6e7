using System;
using System.Windows.Forms;

namespace MobileLines
{
	/// <summary>
	/// The game's start.
	/// </summary>
	public static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
