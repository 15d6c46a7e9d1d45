using System.Windows.Forms;

namespace ZentaTec
{
    /// <summary>
    /// Project-wide display settings, applied by Program.Main before the first form is created.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
