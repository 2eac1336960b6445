/*
 * Builds an OxyPlot model with a date-time x axis and a value y axis, adds one line series per
 * report from its readings, and stores the model in Model. The control is its own DataContext, so
 * its XAML can bind to Model. Nothing is drawn until CreateChart runs with data, and an exception
 * inside it is swallowed, which leaves the previous Model in place.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage.WpfControls.Chart
{
    /// <summary>
    /// One chart of several reports: a line a report on a shared time axis.
    /// </summary>
    public partial class MultTempV : UserControl
    {
        public PlotModel Model { get; private set; }

        public MultTempV()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// showUnit 0 charts temperature in the reports' unit, 1 charts vibration in g. Readings of
        /// -1000 (no value) are left out.
        /// </summary>
        public void CreateChart(AppServer appServer, List<Report> reports, int showUnit)
        {
            try
            {
                // With no reports, Model keeps whatever it held before.
                if (appServer == null || reports == null || reports.Count == 0)
                {
                    return;
                }
                // The axis title and the tracker text use the first report's unit for every line.
                string unit = showUnit == 0 ? reports[0].GetTemperatureUnit() : "g";
                var model = new PlotModel();
                model.Legends.Add(new Legend() { LegendPlacement = LegendPlacement.Outside, LegendPosition = LegendPosition.TopRight, LegendOrientation = LegendOrientation.Horizontal });
                //X轴坐标
                var xaxis = new DateTimeAxis();
                // Each space in the date-time format becomes a line break plus indent, so, for
                // example, a "yyyy-MM-dd HH:mm" label shows the date above the time.
                xaxis.StringFormat = appServer.GetDateTimeFormat().Replace(" ", " \n  ");
                xaxis.MajorGridlineStyle = LineStyle.Dash;
                var yaxis = new LinearAxis();
                yaxis.Title = (showUnit == 0 ? Properties.Resources.l_075 : Properties.Resources.l_076) + "(" + unit + ")";
                yaxis.Position = AxisPosition.Left;
                yaxis.MajorGridlineStyle = LineStyle.Dash;
                // Only the time axis pans and zooms; the value axis keeps its automatic range.
                yaxis.IsPanEnabled = false;
                yaxis.IsZoomEnabled = false;
                model.Axes.Add(xaxis);
                model.Axes.Add(yaxis);

                foreach (Report report in reports)
                {
                    var series = new LineSeries();
                    series.Title = report.DeviceID + "-" + report.SerialID;
                    // In the tracker, {0} is the series title, {2} the time and {4} the value with
                    // at most one decimal: 23.46 shows as 23.5.
                    series.TrackerFormatString = "{2}\n{0}: {4:0.#}" + unit;
                    List<DataPoint> points = new List<DataPoint>();
                    foreach (TerminalData data in report.Datas)
                    {
                        double value = showUnit == 0 ? data.Temperature : data.Vibration;
                        // Vibration readings are checked against the same Temperature_None marker
                        // as temperatures.
                        if (value != DeviceConfig.Temperature_None)
                        {
                            // CreateDataPoint turns the local time into the axis' double.
                            // Temperatures go through report.GetTemperature, and vibration is
                            // plotted as read.
                            points.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), showUnit == 0 ? report.GetTemperature(value) : value));
                        }
                    }
                    series.ItemsSource = points;
                    model.Series.Add(series);
                }
                this.Model = model;
            }
            catch (Exception)
            {
            }
        }
    }
}
