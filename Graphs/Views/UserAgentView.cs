/*
 * Draws a pie chart of how many elements across all points carry each Browser value. The legend is
 * hidden, so the slice labels carry the names. GetItems builds the tally, and ApplyView turns each
 * entry into one randomly coloured slice and then rescales the axes.
 */
namespace Graphs.Views
{
    using System;
    using System.Collections.Generic;
    using Statistics;
    using ZedGraph;
    using System.Drawing;

    public class UserAgentView : IView
    {
        private static Random random = new Random();

        public void ApplyView(Statistic statistic, ZedGraphControl control)
        {
            GraphPane pane = control.GraphPane;
            pane.Legend.IsVisible = false;
            pane.Title.Text = "User Agents";

            Dictionary<string, int> items = GetItems(statistic);

            foreach (KeyValuePair<string, int> item in items)
            {
                // For example, three elements with the same Browser give one slice of value 3.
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
                    // If counting an element throws, for example when the dictionary rejects a
                    // null Browser key, only that element is left out of the tally.
                    try
                    {
                        if (items.ContainsKey(element.Browser))
                        {
                            items[element.Browser]++;
                        }
                        else
                        {
                            items.Add(element.Browser, 1);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return items;
        }

        private Color GetRandomColor()
        {
            return Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255));
        }
    }
}
