/*
 * Builds a two-day statistic, with three requests on the first day and one without a browser on
 * the second. It applies each view to a new ZedGraphControl and reads back the pane the view drew:
 * pie slices as label and value, or bars as label and height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Graphs.Views;
using Statistics;
using Xunit;
using ZedGraph;

namespace Tests
{
    /// <summary>
    /// Each view applied to a control as the main window does; needs an X display (xvfb-run -a).
    /// </summary>
    public class ViewTests
    {
        private static readonly DateTime Day1 = new DateTime(2026, 3, 1), Day2 = new DateTime(2026, 3, 2);

        private static StatisticElement Element(string method, string browser)
        {
            return new StatisticElement { Method = method, Browser = browser };
        }

        private static GraphPane Apply(IView view)
        {
            Statistic statistic = new Statistic { Points = new List<StatisticPoint>
            {
                new StatisticPoint { Date = Day1, Elements = new List<StatisticElement> { Element("GET", "Firefox"), Element("POST", "Firefox"), Element("GET", "Lynx") } },
                new StatisticPoint { Date = Day2, Elements = new List<StatisticElement> { Element("GET", null) } },
            } };
            ZedGraphControl control = new ZedGraphControl();
            view.ApplyView(statistic, control);
            return control.GraphPane;
        }

        private static Dictionary<string, double> Slices(GraphPane pane)
        {
            // ToDictionary throws on a repeated label, so this also checks that each label appears
            // once.
            return pane.CurveList.Cast<PieItem>().ToDictionary(slice => slice.Label.Text, slice => slice.Value);
        }

        [Fact]
        public void MethodViewHasASlicePerMethod()
        {
            GraphPane pane = Apply(new MethodView());
            Assert.Equal("Methods", pane.Title.Text);
            // GET counts 3 because the second day's request adds to the two from the first day.
            Assert.Equal(new Dictionary<string, double> { { "GET", 3 }, { "POST", 1 } }, Slices(pane));
        }

        [Fact]
        public void UserAgentViewHasASlicePerBrowserAndLeavesOutNone()
        {
            GraphPane pane = Apply(new UserAgentView());
            Assert.Equal("User Agents", pane.Title.Text);
            // The element with a null browser gets no slice.
            Assert.Equal(new Dictionary<string, double> { { "Firefox", 2 }, { "Lynx", 1 } }, Slices(pane));
        }

        [Fact]
        public void UserDayViewHasABarPerDay()
        {
            GraphPane pane = Apply(new UserDayView());
            Assert.Equal("User Days", pane.Title.Text);
            // There is one bar per day, labelled with its short date, and its height is that day's
            // request count: 3 and 1.
            Assert.Equal(new[] { Day1.ToShortDateString() + "=3", Day2.ToShortDateString() + "=1" },
                pane.CurveList.Cast<BarItem>().Select(bar => bar.Label.Text + "=" + bar.Points[0].Y));
        }
    }
}
