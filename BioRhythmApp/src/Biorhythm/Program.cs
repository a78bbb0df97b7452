/*
 * Enables visual styles and GDI text rendering, then runs Form1 on an STA thread until that window
 * closes.
 */
using System;
using System.Windows.Forms;

namespace Biorhythm
{
  /// <summary>Starts the Biorhythm Calculator window.</summary>
  internal static class Program
  {
    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new Form1());
    }
  }
}
