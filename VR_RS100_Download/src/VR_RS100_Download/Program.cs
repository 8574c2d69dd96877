using System;
using System.Windows.Forms;

namespace VR_RS100_Download
{
    static class Program
    {
        /// <summary>
        /// エントリポイント
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            VR_RS100_Download form = new VR_RS100_Download();
            // Set before the window exists, as the load handler sets it again: Mono's WinForms
            // recreates the window when this changes later and then waits for a minimised window
            // to be mapped, which never happens.
            form.ShowInTaskbar = false;
            Application.Run(form);
        }
    }
}
