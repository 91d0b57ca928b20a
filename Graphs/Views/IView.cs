/*
 * Contract for views that draw a statistic into a chart control.
 */
namespace Graphs.Views
{
    using Statistics;
    using ZedGraph;

    public interface IView
    {
        void ApplyView(Statistic statistic, ZedGraphControl control);
    }
}
