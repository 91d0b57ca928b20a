/*
 * Draws a pie chart of how often each Method value appears across the elements of every point in a
 * statistic. GetItems builds the tally, and ApplyView adds one slice per distinct method and then
 * rescales the axes.
 */
namespace Graphs.Views
{
    using System;
    using System.Collections.Generic;
    using Statistics;
    using ZedGraph;
    using System.Drawing;

    public class MethodView : IView
    {
        private static Random random = new Random();

        public void ApplyView(Statistic statistic, ZedGraphControl control)
        {
            GraphPane pane = control.GraphPane;
            pane.Title.Text = "Methods";

            Dictionary<string, int> items = GetItems(statistic);

            foreach (KeyValuePair<string, int> item in items)
            {
                // Slice size is the tally, filled with a 45-degree gradient between two random
                // colours and not pulled out from the pie.
                pane.AddPieSlice(item.Value, GetRandomColor(), GetRandomColor(), 45, 0, item.Key);
            }

            control.AxisChange();
        }

        private Dictionary<string, int> GetItems(Statistic statistic)
        {
            Dictionary<string, int> items = new Dictionary<string, int>();

            foreach (StatisticPoint point in statistic.Points)
            {
                foreach (StatisticElement element in point.Elements)
                {
                    if (items.ContainsKey(element.Method))
                    {
                        items[element.Method]++;
                    }
                    else
                    {
                        items.Add(element.Method, 1);
                    }
                }
            }

            return items;
        }

        private Color GetRandomColor()
        {
            // Each channel falls in 0 to 254, because the upper bound of Next is exclusive.
            return Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255));
        }
    }
}
