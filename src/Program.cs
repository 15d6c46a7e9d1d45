using System;
using System.Windows.Forms;

namespace ZentaTec
{
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Runs before the first form is created so project-wide display settings apply.
            ApplicationConfiguration.Initialize();
            Application.Run(new Form1());
        }
    }
}
