/*
 * Loads a Statistic from an XML file through StatisticSaver and draws it with one IView at a time
 * on a single ZedGraph control. Menu items either open a file or pick a view. ShowView stores the
 * pick but draws only once a statistic is loaded. OpenFile then redraws with the stored view, so a
 * view chosen before opening applies to the file opened next.
 */
namespace Graphs
{
    using System.Windows.Forms;
    using Graphs.Views;
    using Statistics;
    using ZedGraph;

    /// <summary>
    /// Shows one statistic file in the view chosen from the menu.
    /// </summary>
    public class MainForm : Form
    {
        private ZedGraphControl graph = new ZedGraphControl { Dock = DockStyle.Fill };
        private Statistic statistic;
        /// <summary>
        /// Used when a file is opened before any view is picked from the menu.
        /// </summary>
        private IView view = new MethodView();

        public MainForm(string file)
        {
            Text = "Graphs";
            Width = 800;
            Height = 600;
            MenuStrip menu = new MenuStrip();
            menu.Items.Add("Open...", null, (s, e) => Open());
            menu.Items.Add("Methods", null, (s, e) => ShowView(new MethodView()));
            menu.Items.Add("User Agents", null, (s, e) => ShowView(new UserAgentView()));
            menu.Items.Add("User Days", null, (s, e) => ShowView(new UserDayView()));
            Controls.Add(graph);
            // The graph is added before the menu, which docks at the top, so the fill takes only
            // the space the menu leaves.
            Controls.Add(menu);
            MainMenuStrip = menu;
            if (file != null)
            {
                OpenFile(file);
            }
        }

        private void Open()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Statistic (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenFile(dialog.FileName);
                }
            }
        }

        private void OpenFile(string file)
        {
            statistic = StatisticSaver.LoadStatistic(file);
            Text = "Graphs - " + file;
            ShowView(view);
        }

        /// <summary>
        /// Every view adds to the pane it is given, so each one draws on a fresh pane.
        /// </summary>
        private void ShowView(IView view)
        {
            this.view = view;
            if (statistic != null)
            {
                // Keeps the old pane's rectangle so the new pane covers the same area of the
                // control.
                graph.GraphPane = new GraphPane(graph.GraphPane.Rect, "", "", "");
                view.ApplyView(statistic, graph);
                graph.Invalidate();
            }
        }
    }
}
