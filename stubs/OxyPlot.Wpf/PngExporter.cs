// Stand-in for OxyPlot.Wpf's PngExporter: hands on to OxyPlot.SkiaSharp's, which draws without WPF.
using System.IO;

namespace OxyPlot.Wpf
{
    public class PngExporter
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public void ExportToFile(IPlotModel model, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                Export(model, stream, Width, Height);
            }
        }

        /// <summary>
        /// Text is drawn without HarfBuzz shaping (WPF's own text has none either), so no HarfBuzz native
        /// library is needed.
        /// </summary>
        internal static void Export(IPlotModel model, Stream stream, int width, int height)
        {
            new OxyPlot.SkiaSharp.PngExporter { Width = width, Height = height, UseTextShaping = false }.Export(model, stream);
        }
    }
}
