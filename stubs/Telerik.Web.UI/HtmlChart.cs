// Stand-in for Telerik.Web.UI's RadHtmlChart (a commercial suite no package registry serves).
// Draws scatter-line series as a plain inline SVG with a legend.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class ScatterSeriesItem
    {
        public ScatterSeriesItem() { }
        public ScatterSeriesItem(decimal? x, decimal? y) { X = x; Y = y; }
        public decimal? X { get; set; }
        public decimal? Y { get; set; }
    }

    public class VisibleAppearance { public bool Visible { get; set; } = true; }
    public class LineAppearance { public Unit Width { get; set; } }
    public class MarkersAppearance { public int Size { get; set; } = 6; }
    public class SeriesItemCollection : List<ScatterSeriesItem> { }
    public class SeriesCollection : List<ScatterLineSeries> { }
    public class PlotArea { public SeriesCollection Series { get; } = new SeriesCollection(); }

    public class ScatterLineSeries
    {
        public string Name { get; set; }
        public VisibleAppearance LabelsAppearance { get; } = new VisibleAppearance();
        public VisibleAppearance TooltipsAppearance { get; } = new VisibleAppearance();
        public LineAppearance LineAppearance { get; } = new LineAppearance();
        public MarkersAppearance MarkersAppearance { get; } = new MarkersAppearance();
        public SeriesItemCollection SeriesItems { get; } = new SeriesItemCollection();
    }

    public class RadHtmlChart : WebControl
    {
        static readonly string[] Colors = { "#2f7ed8", "#d9534f", "#5cb85c", "#f0ad4e", "#8e44ad", "#16a085" };
        public PlotArea PlotArea { get; } = new PlotArea();
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        static string N(double d) { return d.ToString("0.##", CultureInfo.InvariantCulture); }
        static string E(string s) { return HttpUtility.HtmlEncode(s ?? ""); }

        /// <summary>
        /// The whole chart is built here as server-side SVG markup, with a fixed colour list and no
        /// axes or grid. The real RadHtmlChart renders in the browser with script and draws its own
        /// axes.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            double w = Width.IsEmpty || Width.Type != UnitType.Pixel ? 600 : Width.Value;
            double h = Height.IsEmpty || Height.Type != UnitType.Pixel ? 400 : Height.Value, pad = 20;
            var pts = PlotArea.Series.SelectMany(s => s.SeriesItems).Where(p => p.X.HasValue && p.Y.HasValue).ToList();
            double minX = pts.Count > 0 ? (double)pts.Min(p => p.X.Value) : 0, maxX = pts.Count > 0 ? (double)pts.Max(p => p.X.Value) : 1;
            double minY = pts.Count > 0 ? (double)pts.Min(p => p.Y.Value) : 0, maxY = pts.Count > 0 ? (double)pts.Max(p => p.Y.Value) : 1;
            if (maxX <= minX) maxX = minX + 1;
            if (maxY <= minY) maxY = minY + 1;
            var sb = new StringBuilder();
            sb.AppendFormat("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">", N(w), N(h));
            sb.Append("<rect width=\"100%\" height=\"100%\" fill=\"#fff\" stroke=\"#ccc\"/>");
            var legend = new StringBuilder("<div class=\"RadHtmlChartLegend\">");
            for (int i = 0; i < PlotArea.Series.Count; i++)
            {
                ScatterLineSeries s = PlotArea.Series[i];
                string color = Colors[i % Colors.Length];
                double stroke = s.LineAppearance.Width.IsEmpty ? 2 : s.LineAppearance.Width.Value;
                var line = new StringBuilder();
                var marks = new StringBuilder();
                foreach (ScatterSeriesItem p in s.SeriesItems.Where(p => p.X.HasValue && p.Y.HasValue))
                {
                    double x = pad + ((double)p.X.Value - minX) / (maxX - minX) * (w - 2 * pad);
                    double y = h - pad - ((double)p.Y.Value - minY) / (maxY - minY) * (h - 2 * pad);
                    string label = E(s.Name) + ": " + p.X.Value.ToString(CultureInfo.InvariantCulture) + ", " + p.Y.Value.ToString(CultureInfo.InvariantCulture);
                    line.Append(N(x)).Append(',').Append(N(y)).Append(' ');
                    marks.AppendFormat("<circle cx=\"{0}\" cy=\"{1}\" r=\"{2}\" fill=\"{3}\">{4}</circle>", N(x), N(y),
                        N(s.MarkersAppearance.Size / 2.0), color, s.TooltipsAppearance.Visible ? "<title>" + label + "</title>" : "");
                    if (s.LabelsAppearance.Visible)
                        marks.AppendFormat("<text x=\"{0}\" y=\"{1}\" font-size=\"10\">{2}</text>", N(x + 4), N(y - 4), E(p.Y.Value.ToString(CultureInfo.InvariantCulture)));
                }
                sb.AppendFormat("<polyline fill=\"none\" stroke=\"{0}\" stroke-width=\"{1}\" points=\"{2}\"/>", color, N(stroke), line.ToString().TrimEnd());
                sb.Append(marks);
                legend.AppendFormat("<span style=\"color:{0}\">&#9632; {1}</span> ", color, E(s.Name));
            }
            sb.Append("</svg>");
            writer.Write(sb.ToString());
            writer.Write(legend.Append("</div>").ToString());
        }
    }
}
