/*
 * Starts the Windows Forms message loop on a new MainForm.
 */
using System;
using System.Windows.Forms;

namespace Ecu.Tools
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
