// Stand-in for OxyPlot.Wpf's PlotView: shows Model as a picture drawn by OxyPlot.SkiaSharp, drawn again
// when Model or the size changes (no tracker, zoom or pan).
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).Render()));

        private readonly Image _Image = new Image();

        public PlotView()
        {
            Content = _Image;
            SizeChanged += (s, e) => Render();
        }

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Redraws only when Model is replaced or the size changes. OxyPlot's PlotView also redraws
        /// on the model's InvalidatePlot, which never reaches this view.
        /// </summary>
        private void Render()
        {
            if (Model == null || ActualWidth < 1 || ActualHeight < 1)
            {
                _Image.Source = null;
                return;
            }

            using (var stream = new MemoryStream())
            {
                PngExporter.Export(Model, stream, (int)ActualWidth, (int)ActualHeight);
                stream.Position = 0;
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                _Image.Source = bitmap;
            }
        }
    }
}
