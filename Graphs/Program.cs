namespace Graphs
{
    using System;
    using System.Windows.Forms;

    public static class Program
    {
        /// <summary>
        /// Opens the main window, on the statistic file named as the first argument if there is one.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
        }
    }
}
