/*
 * Draws a bar chart with one bar per statistic point, showing how many elements that point holds
 * and labelled in the legend by its date. GetItems maps each date to its count, and ApplyView
 * makes a separate bar curve for each.
 */
namespace Graphs.Views
{
    using System;
    using System.Collections.Generic;
    using Statistics;
    using ZedGraph;
    using System.Drawing;

    public class UserDayView : IView
    {
        private static Random random = new Random();

        public void ApplyView(Statistic statistic, ZedGraphControl control)
        {
            GraphPane pane = control.GraphPane;
            pane.Title.Text = "User Days";

            Dictionary<DateTime, int> items = GetItems(statistic);

            foreach (KeyValuePair<DateTime, int> item in items)
            {
                PointPairList list = new PointPairList();
                // Each bar sits at x = 0 with height equal to the count, so the bars form one
                // side-by-side cluster.
                list.Add(0, item.Value, 10);
                pane.CurveList.Add(new BarItem(item.Key.ToShortDateString(), list, GetRandomColor()));
            }

            // Hide the x axis labels
            pane.XAxis.IsVisible = false;

            control.AxisChange();

            // Runs after AxisChange so the labels are placed on the final scale, with no decimals,
            // at the bar centres.
            BarItem.CreateBarLabels(pane, true, "f0");
        }

        private Dictionary<DateTime, int> GetItems(Statistic statistic)
        {
            Dictionary<DateTime, int> items = new Dictionary<DateTime, int>();

            foreach (StatisticPoint point in statistic.Points)
            {
                int count = 0;
                foreach (StatisticElement element in point.Elements)
                {
                    count++;
                }
                // Add throws if two points share a Date, so the dates must be distinct.
                items.Add(point.Date, count);
            }

            return items;
        }

        private Color GetRandomColor()
        {
            return Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255));
        }
    }
}
