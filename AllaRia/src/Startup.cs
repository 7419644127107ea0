using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("ZenvoNia.Tests")]

namespace AllaRia
{
    /// <summary>
    /// The start of the program: the main window.
    /// </summary>
    internal static class Startup
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FSMainForm());
        }
    }
}
