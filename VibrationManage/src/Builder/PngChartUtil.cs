/*
 * Renders a report's logged temperature and vibration readings into 700 by 350 PNG line charts
 * with OxyPlot and returns the path of the written file. GeneratePngChart is the entry point: it
 * stores the AppServer and Report in fields and then picks one of three builders by type id. The
 * builders read those fields without checking them, so a direct call needs both set first. Each
 * builder ensures a Temp folder exists under the application data path, adds a time axis, value
 * axes, line series, horizontal alarm-limit lines and up to six numbered mark lines, sizes the
 * value axis around the data and limits, and exports. The temperature chart and the combined chart
 * write the same file name, so whichever runs later replaces the earlier image.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage.Builder
{
    /// <summary>
    /// Keeps its inputs and last result in public fields rather than passing them between methods,
    /// so one instance is not suited to building two charts at once: a second call replaces
    /// _AppServer, _Report and outFilePath.
    /// </summary>
    public class PngChartUtil
    {
        /// <summary>
        /// Guaranteed non-null by the constructor, which throws rather than accept a null.
        /// </summary>
        public BuilderOptions Options;
        /// <summary>
        /// Set by GeneratePngChart; the builders read the date format from it, and a builder called
        /// before it is set fails on a null reference.
        /// </summary>
        public AppServer _AppServer;
        /// <summary>
        /// Set together with _AppServer; the builders take the readings, alarm limits, min/max
        /// values and temperature conversion from this report.
        /// </summary>
        public VibrationManage.Model.Report _Report;
        /// <summary>
        /// Holds the path of the most recent successful export; a builder that throws leaves the
        /// previous value in place.
        /// </summary>
        public string outFilePath;
        public string TemperatureUnit = "°C";

        /// <summary>
        /// Throws a plain Exception on a null argument, so a builder can never exist without
        /// options.
        /// </summary>
        public PngChartUtil(BuilderOptions options)
        {
            if (options == null) throw new Exception("Options is not null");
            Options = options;
        }

        /// <summary>
        /// Dispatches on typeId: 1 gives the temperature chart, 2 the vibration chart, and any
        /// other value, including 0 or negatives, the combined chart. Every exception, from the
        /// null checks, the builders, folder creation or the export, is logged and turned into a
        /// null return, so callers must test for null rather than catch.
        /// </summary>
        public string GeneratePngChart(AppServer appServer, VibrationManage.Model.Report report, int typeId)
        {
            try
            {
                // The checks come before the assignments, so a rejected call leaves the fields
                // holding the previous report and server.
                if (appServer == null) throw new Exception("appServer is null");
                if (report == null) throw new Exception("report is null");
                _AppServer = appServer;
                _Report = report;
                if (typeId == 1)
                {
                    return GeneratePngChartByTemp();
                }
                else if (typeId == 2)
                {
                    return GeneratePngChartByV();
                }
                else
                {
                    return GeneratePngChartByTempV();
                }
            }
            catch (Exception ex)
            {
                // The log line puts the stack trace before the message; the exception is not
                // rethrown.
                LogHelper.WriteLog(LogFile.Error, "PngChartUtil GeneratePngChart => " + ex.StackTrace + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a single-axis temperature chart from the report's readings, alarm limits and mark
        /// events, and writes it to Temp\chart.png.
        /// </summary>
        public string GeneratePngChartByTemp()
        {
            // Creating the folder first keeps the export from failing on a missing directory;
            // CreateDirectory is harmless if a race creates it in between.
            if (!System.IO.Directory.Exists(AppServer.AppDataPath + @"Temp\"))
            {
                System.IO.Directory.CreateDirectory(AppServer.AppDataPath + @"Temp\");
            }
            // A fixed name means each run overwrites the previous image, which is also the file
            // GeneratePngChartByTempV writes.
            string path = AppServer.AppDataPath + @"Temp\chart.png";
            var plotModel = new PlotModel();
            // The legend sits outside the plot area below it, laid out in one horizontal row, so
            // it never covers the curves.
            plotModel.Legends.Add(new OxyPlot.Legends.Legend()
            {
                LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside,
                LegendPosition = OxyPlot.Legends.LegendPosition.BottomCenter,
                LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal
            });
            DateTimeAxis timeAxis = new OxyPlot.Axes.DateTimeAxis();
            // Each space in the application's date-time format becomes a line break, so a label
            // such as "yyyy-MM-dd HH:mm" prints the date and time on separate lines and the labels
            // stay narrow.
            timeAxis.StringFormat = _AppServer.GetDateTimeFormat().Replace(" ", " \n  ");
            timeAxis.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            // Pan and zoom only matter when the model is shown interactively; the PNG export
            // renders the initial view.
            timeAxis.IsPanEnabled = true;
            timeAxis.IsZoomEnabled = true;
            LinearAxis dataAxisTemp = new OxyPlot.Axes.LinearAxis();
            // The key ties the series and the alarm and mark annotations to this axis; they must
            // use the same string.
            dataAxisTemp.Key = "Temp";
            // The unit in the title comes from the report, so it matches the converted values the
            // points are plotted in.
            dataAxisTemp.Title = Properties.Resources.l_075 + "(" + _Report.GetTemperatureUnit() + ")";
            dataAxisTemp.AxisTitleDistance = 2;
            dataAxisTemp.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            dataAxisTemp.IsPanEnabled = true;
            dataAxisTemp.IsZoomEnabled = true;
            plotModel.Axes.Add(timeAxis);
            plotModel.Axes.Add(dataAxisTemp);
            LineSeries seriesTemp = new OxyPlot.Series.LineSeries();
            seriesTemp.YAxisKey = "Temp";
            seriesTemp.Title = Properties.Resources.l_075;
            // In OxyPlot's tracker format {2} is the X value, {0} the series title and {4} the Y
            // value, shown here with at most one decimal; the tracker appears only in interactive
            // views.
            seriesTemp.TrackerFormatString = "{2}\n{0}: {4:0.#}" + _Report.GetTemperatureUnit();
            seriesTemp.Color = OxyColor.FromRgb(0, 0, 255);
            plotModel.Series.Add(seriesTemp);
            //Mark
            LineSeries seriesMark = new OxyPlot.Series.LineSeries();
            // This series is given no points; it only places the green mark color and its title in
            // the legend beside the temperature curve.
            seriesMark.Title = Properties.Resources.l_219;
            seriesMark.Color = OxyColor.FromRgb(0, 128, 0);
            plotModel.Series.Add(seriesMark);
            // Collects the timestamps of mark rows in data order; only the first six become lines
            // further down.
            List<DateTime> markList = new List<DateTime>();
            // Rows whose temperature equals the DeviceConfig.Temperature_None sentinel are
            // dropped, so they neither plot nor contribute a mark.
            List<TerminalData> datas = _Report.Datas.Where(a => a.Temperature != DeviceConfig.Temperature_None).ToList();
            if (datas.Count > 0)
            {
                List<DataPoint> points = new List<DataPoint>();
                for (int i = 0; i < datas.Count; i++)
                {
                    TerminalData item = datas[i];
                    // Raw readings go through _Report.GetTemperature, so the curve is drawn in the
                    // report's unit, the same unit named in the axis title.
                    points.Add(OxyPlot.Axes.DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(item.CreateTime), item.Temperature != DeviceConfig.Temperature_None ? _Report.GetTemperature(item.Temperature) : double.NaN));
                    // Both plain marks and marks that also carry an alarm count as marks.
                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                    {
                        markList.Add(DateTimeUtil.GetDateTime(item.CreateTime));
                    }
                }
                // With no usable rows the series keeps no ItemsSource and the chart exports with
                // axes, legend and any limit lines only.
                seriesTemp.ItemsSource = points;
            }
            // Each alarm entry can add a low line, a high line, both or neither, depending on its
            // enable flags and whether the limit holds the sentinel.
            if (_Report.TemperatureAlarmList != null && _Report.TemperatureAlarmList.Count() > 0)
            {
                foreach (var item in _Report.TemperatureAlarmList)
                {
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation line = new LineAnnotation();
                        // The label shows the limit in the report's unit via GetStringTemperature,
                        // matching the converted curve.
                        line.Text = Properties.Resources.l_062 + " : " + _Report.GetStringTemperature(item.L) + _Report.GetTemperatureUnit();
                        line.YAxisKey = "Temp";
                        // The limit is converted with GetTemperature just as the points are, so
                        // the line sits at the right height on the same axis.
                        line.Y = _Report.GetTemperature(item.L); ;
                        line.Type = LineAnnotationType.Horizontal;
                        line.Color = OxyColor.FromRgb(0, 0, 255);
                        line.LineStyle = LineStyle.Solid;
                        line.TextMargin = 490;
                        // The annotation is added before its margin is changed for en-US; because
                        // the collection holds the same object, the later assignment still takes
                        // effect.
                        plotModel.Annotations.Add(line);
                        if (AppServer.AppLanguage == "en-US")
                        {
                            line.TextMargin = 440;
                        }
                    }
                    // The high limit follows the same rules as the low limit, with its own label
                    // text.
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation line = new LineAnnotation();
                        line.Text = Properties.Resources.l_063 + " : " + _Report.GetStringTemperature(item.H) + _Report.GetTemperatureUnit();
                        line.YAxisKey = "Temp";
                        line.Y = _Report.GetTemperature(item.H); ;
                        line.Type = LineAnnotationType.Horizontal;
                        line.Color = OxyColor.FromRgb(0, 0, 255);
                        line.LineStyle = LineStyle.Solid;
                        line.TextMargin = 490;
                        plotModel.Annotations.Add(line);
                        if (AppServer.AppLanguage == "en-US")
                        {
                            line.TextMargin = 440;
                        }
                    }
                }
            }
            // Mark lines are vertical at each mark time and numbered 1 to 6 in data order; marks
            // after the sixth get no line.
            if (markList.Count > 0)
            {
                // Each block repeats the same styling and differs only in index and label; adding
                // a seventh mark would need another block.
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[0]);
                line.YAxisKey = "Temp";
                line.Text = "1";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 1)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[1]);
                line.YAxisKey = "Temp";
                line.Text = "2";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 2)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[2]);
                line.YAxisKey = "Temp";
                line.Text = "3";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 3)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[3]);
                line.YAxisKey = "Temp";
                line.Text = "4";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 4)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[4]);
                line.YAxisKey = "Temp";
                line.Text = "5";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 5)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[5]);
                line.YAxisKey = "Temp";
                line.Text = "6";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }

            // The value axis range starts from the report's temperature minimum and maximum and is
            // then widened to include every enabled limit that is not the sentinel, so limit lines
            // are never off-scale.
            double Pic_min = _Report.T_Min;
            double Pic_max = _Report.T_Max;
            if (_Report.TemperatureAlarmList != null)
            {
                foreach (var item in _Report.TemperatureAlarmList)
                {
                    // A limit only widens the range when it lies outside it; limits inside the
                    // data span change nothing.
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None && item.L < Pic_min)
                    {
                        Pic_min = item.L;
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None && item.H > Pic_max)
                    {
                        Pic_max = item.H;
                    }
                }
            }
            // A min or max still equal to the sentinel means the report had no valid extreme; NaN
            // marks this so the range is left to OxyPlot.
            if (Pic_min == DeviceConfig.Temperature_None) Pic_min = double.NaN;
            if (Pic_max == DeviceConfig.Temperature_None) Pic_max = double.NaN;

            if (!double.IsNaN(Pic_max) && !double.IsNaN(Pic_min))
            {
                // Ten percent padding is added at both ends. Example: T_Min 20, T_Max 30 and an
                // enabled low limit 15 give Pic_min 15, span 15, padding 1.5, so the axis runs
                // from 13.5 to 31.5.
                var span = Math.Abs(Pic_max - Pic_min);
                // A zero span, such as a constant reading with no limits, would give equal Minimum
                // and Maximum, so the axis is left on automatic range instead.
                if (span > 0)
                {
                    // Both terms are narrowed to float before subtraction, so the limits carry
                    // float precision even though the axis stores doubles.
                    dataAxisTemp.Minimum = (float)Pic_min - (float)(span * 0.1);
                    dataAxisTemp.Maximum = (float)Pic_max + (float)(span * 0.1);
                }
            }

            // The image size is fixed at 700 by 350 pixels whatever the number of points.
            PngExporter pngExporter = new PngExporter() { Width = 700, Height = 350 };
            pngExporter.ExportToFile(plotModel, path);
            // Recorded only after the export call returns, so a failed export does not update the
            // field.
            outFilePath = path;
            return path;
        }

        /// <summary>
        /// Builds a vibration-only chart, in g, and writes it to Temp\chartByV.png, a name distinct
        /// from the temperature charts so it does not overwrite them.
        /// </summary>
        public string GeneratePngChartByV()
        {
            if (!System.IO.Directory.Exists(AppServer.AppDataPath + @"Temp\"))
            {
                System.IO.Directory.CreateDirectory(AppServer.AppDataPath + @"Temp\");
            }
            string path = AppServer.AppDataPath + @"Temp\chartByV.png";
            var plotModel = new PlotModel();
            plotModel.Legends.Add(new OxyPlot.Legends.Legend()
            {
                LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside,
                LegendPosition = OxyPlot.Legends.LegendPosition.BottomCenter,
                LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal
            });
            DateTimeAxis timeAxis = new OxyPlot.Axes.DateTimeAxis();
            // Uses the same two-line date label as the temperature chart.
            timeAxis.StringFormat = _AppServer.GetDateTimeFormat().Replace(" ", " \n  ");
            timeAxis.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            timeAxis.IsPanEnabled = true;
            timeAxis.IsZoomEnabled = true;
            LinearAxis dataAxisV = new OxyPlot.Axes.LinearAxis();
            dataAxisV.Key = "V";
            // The unit is fixed as g; vibration values are plotted as stored, with no conversion
            // step like the temperature's.
            dataAxisV.Title = Properties.Resources.l_076 + "(g)";
            dataAxisV.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            dataAxisV.IsPanEnabled = true;
            dataAxisV.IsZoomEnabled = true;

            plotModel.Axes.Add(timeAxis);
            plotModel.Axes.Add(dataAxisV);
            LineSeries seriesVibration = new OxyPlot.Series.LineSeries();
            seriesVibration.Title = Properties.Resources.l_076;
            seriesVibration.YAxisKey = "V";
            // Same tracker layout as the temperature series, with g appended to the value.
            seriesVibration.TrackerFormatString = "{2}\n{0}: {4:0.#}g";
            seriesVibration.Color = OxyColor.FromRgb(0, 0, 0);
            // The series stays empty, and the chart shows only axes and limits, when the chosen
            // source has no usable rows.
            plotModel.Series.Add(seriesVibration);
            //Mark
            LineSeries seriesMark = new OxyPlot.Series.LineSeries();
            seriesMark.Title = Properties.Resources.l_219;
            seriesMark.Color = OxyColor.FromRgb(0, 128, 0);
            plotModel.Series.Add(seriesMark);
            List<DateTime> markList = new List<DateTime>();
            // The acceleration mode picks the data source: trigger mode plots the trigger event
            // records, any other mode the report's regular readings.
            if (_Report.AccelerationMode == AccelerationMode.Trigger)
            {
                #region 加速度
                {
                    // Event records whose vibration equals the Temperature_None sentinel are
                    // dropped, so the sentinel serves as the "no value" marker for vibration too.
                    List<AccelerationTriggerEventData> datas = _Report.AccelerationTriggerEventDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).ToList();
                    if (datas.Count > 0)
                    {
                        List<DataPoint> points = new List<DataPoint>();
                        for (int i = 0; i < datas.Count; i++)
                        {
                            AccelerationTriggerEventData item = datas[i];
                            points.Add(OxyPlot.Axes.DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(item.CreateTime), item.Vibration != DeviceConfig.Temperature_None ? item.Vibration : double.NaN));
                        }
                        seriesVibration.ItemsSource = points;
                    }
                }
                #endregion
            }
            else
            {
                #region 统计
                {
                    // Outside trigger mode the regular rows are used, filtered on vibration rather
                    // than temperature, so rows lacking a temperature still plot here.
                    List<TerminalData> datas = _Report.Datas.Where(a => a.Vibration != DeviceConfig.Temperature_None).ToList();
                    if (datas.Count > 0)
                    {
                        List<DataPoint> points = new List<DataPoint>();
                        for (int i = 0; i < datas.Count; i++)
                        {
                            TerminalData item = datas[i];
                            points.Add(OxyPlot.Axes.DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(item.CreateTime), item.Vibration != DeviceConfig.Temperature_None ? item.Vibration : double.NaN));
                        }
                        seriesVibration.ItemsSource = points;
                    }
                }
            }
            #endregion
            // Vibration limits become black horizontal lines on the V axis, drawn only when
            // enabled and not equal to the sentinel.
            if (_Report.VibrationAlarmList != null && _Report.VibrationAlarmList.Count() > 0)
            {
                foreach (var item in _Report.VibrationAlarmList)
                {
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation line = new LineAnnotation();
                        // The label uses the limit's default ToString, so its digits and decimal
                        // separator follow the current culture, unlike the temperature labels.
                        line.Text = Properties.Resources.l_064 + " : " + item.L.ToString() + "g";
                        line.YAxisKey = "V";
                        line.Y = item.L; ;
                        line.Type = LineAnnotationType.Horizontal;
                        line.Color = OxyColor.FromRgb(0, 0, 0);
                        line.LineStyle = LineStyle.Solid;
                        // Aligning the text to the bottom places the label against its line rather
                        // than centred on it.
                        line.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                        plotModel.Annotations.Add(line);
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation line = new LineAnnotation();
                        line.Text = Properties.Resources.l_065 + " : " + item.H.ToString() + "g";
                        line.YAxisKey = "V";
                        line.Y = item.H; ;
                        line.Type = LineAnnotationType.Horizontal;
                        line.Color = OxyColor.FromRgb(0, 0, 0);
                        line.LineStyle = LineStyle.Solid;
                        line.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                        plotModel.Annotations.Add(line);
                    }
                }
            }
            if (markList.Count > 0)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[0]);
                line.YAxisKey = "Temp";
                line.Text = "1";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 1)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[1]);
                line.YAxisKey = "Temp";
                line.Text = "2";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 2)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[2]);
                line.YAxisKey = "Temp";
                line.Text = "3";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 3)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[3]);
                line.YAxisKey = "Temp";
                line.Text = "4";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 4)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[4]);
                line.YAxisKey = "Temp";
                line.Text = "5";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 5)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[5]);
                line.YAxisKey = "Temp";
                line.Text = "6";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }

            // Range logic matches the temperature chart but starts from the report's vibration
            // extremes. Example: V_Min 0.5, V_Max 2.5 and an enabled high limit 4 give span 3.5
            // and padding 0.35, so the axis runs from 0.15 to 4.35.
            double Pic_min = _Report.V_Min;
            double Pic_max = _Report.V_Max;
            if (_Report.VibrationAlarmList != null)
            {
                foreach (var item in _Report.VibrationAlarmList)
                {
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None && item.L < Pic_min)
                    {
                        Pic_min = item.L;
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None && item.H > Pic_max)
                    {
                        Pic_max = item.H;
                    }
                }
            }
            // The vibration extremes are tested against the same temperature sentinel used
            // everywhere else in this class.
            if (Pic_min == DeviceConfig.Temperature_None) Pic_min = double.NaN;
            if (Pic_max == DeviceConfig.Temperature_None) Pic_max = double.NaN;

            if (!double.IsNaN(Pic_max) && !double.IsNaN(Pic_min))
            {
                var span = Math.Abs(Pic_max - Pic_min);
                // A zero span leaves the axis on OxyPlot's automatic range.
                if (span > 0)
                {
                    dataAxisV.Minimum = (float)Pic_min - (float)(span * 0.1);
                    dataAxisV.Maximum = (float)Pic_max + (float)(span * 0.1);
                }
            }

            // Same fixed 700 by 350 export as the other charts.
            PngExporter pngExporter = new PngExporter() { Width = 700, Height = 350 };
            pngExporter.ExportToFile(plotModel, path);
            outFilePath = path;
            return path;
        }

        /// <summary>
        /// Builds a chart with temperature on a left axis and vibration on a right axis sharing one
        /// time axis, and writes it to Temp\chart.png, the same file as the temperature-only chart.
        /// </summary>
        public string GeneratePngChartByTempV()
        {
            if (!System.IO.Directory.Exists(AppServer.AppDataPath + @"Temp\"))
            {
                System.IO.Directory.CreateDirectory(AppServer.AppDataPath + @"Temp\");
            }
            string path = AppServer.AppDataPath + @"Temp\chart.png";
            var plotModel = new PlotModel();
            plotModel.Legends.Add(new OxyPlot.Legends.Legend()
            {
                LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside,
                LegendPosition = OxyPlot.Legends.LegendPosition.BottomCenter,
                LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal
            });
            DateTimeAxis timeAxis = new OxyPlot.Axes.DateTimeAxis();
            timeAxis.StringFormat = _AppServer.GetDateTimeFormat().Replace(" ", " \n  ");
            timeAxis.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            timeAxis.IsPanEnabled = true;
            timeAxis.IsZoomEnabled = true;
            LinearAxis dataAxisTemp = new OxyPlot.Axes.LinearAxis();
            dataAxisTemp.Key = "Temp";
            dataAxisTemp.Title = Properties.Resources.l_075 + "(" + _Report.GetTemperatureUnit() + ")";
            // The temperature axis is pinned to the left and the vibration axis to the right.
            dataAxisTemp.Position = OxyPlot.Axes.AxisPosition.Left;
            dataAxisTemp.AxisTitleDistance = 2;
            dataAxisTemp.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            dataAxisTemp.IsPanEnabled = true;
            dataAxisTemp.IsZoomEnabled = true;
            // A second value axis keyed "V"; each series and annotation chooses its axis by key,
            // so the two scales stay independent.
            LinearAxis dataAxisV = new OxyPlot.Axes.LinearAxis();
            dataAxisV.Key = "V";
            dataAxisV.Title = Properties.Resources.l_076 + "(g)";
            dataAxisV.Position = OxyPlot.Axes.AxisPosition.Right;
            dataAxisV.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            dataAxisV.IsPanEnabled = true;
            dataAxisV.IsZoomEnabled = true;

            plotModel.Axes.Add(timeAxis);
            plotModel.Axes.Add(dataAxisTemp);
            plotModel.Axes.Add(dataAxisV);
            // Vibration is added first and temperature second, which also sets the order of their
            // legend entries.
            LineSeries seriesVibration = new OxyPlot.Series.LineSeries();
            seriesVibration.Title = Properties.Resources.l_076;
            seriesVibration.YAxisKey = "V";
            seriesVibration.TrackerFormatString = "{2}\n{0}: {4:0.#}g";
            seriesVibration.Color = OxyColor.FromRgb(0, 0, 0);
            plotModel.Series.Add(seriesVibration);
            LineSeries seriesTemp = new OxyPlot.Series.LineSeries();
            seriesTemp.YAxisKey = "Temp";
            seriesTemp.Title = Properties.Resources.l_075;
            seriesTemp.TrackerFormatString = "{2}\n{0}: {4:0.#}" + _Report.GetTemperatureUnit();
            seriesTemp.Color = OxyColor.FromRgb(0, 0, 255);
            plotModel.Series.Add(seriesTemp);
            //Mark
            LineSeries seriesMark = new OxyPlot.Series.LineSeries();
            seriesMark.Title = Properties.Resources.l_219;
            seriesMark.Color = OxyColor.FromRgb(0, 128, 0);
            plotModel.Series.Add(seriesMark);
            List<DateTime> markList = new List<DateTime>();
            // Rows are filtered on temperature only, so a row lacking a temperature contributes no
            // vibration point either, even when its vibration is valid.
            List<TerminalData> datas = _Report.Datas.Where(a => a.Temperature != DeviceConfig.Temperature_None).ToList();
            if (datas.Count > 0)
            {
                List<DataPoint> points = new List<DataPoint>();
                // Both point lists are filled in one pass over the same rows, so they have equal
                // length and matching timestamps.
                List<DataPoint> pointsV = new List<DataPoint>();
                for (int i = 0; i < datas.Count; i++)
                {
                    TerminalData item = datas[i];
                    points.Add(OxyPlot.Axes.DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(item.CreateTime), item.Temperature != DeviceConfig.Temperature_None ? _Report.GetTemperature(item.Temperature) : double.NaN));
                    // A sentinel vibration becomes NaN, which OxyPlot treats as an invalid point
                    // and does not plot, leaving a gap in the vibration line.
                    pointsV.Add(OxyPlot.Axes.DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(item.CreateTime), item.Vibration != DeviceConfig.Temperature_None ? item.Vibration : double.NaN));
                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                    {
                        // Marks are taken from the temperature-filtered rows, so a mark on a row
                        // with no temperature is not drawn.
                        markList.Add(DateTimeUtil.GetDateTime(item.CreateTime));
                    }
                }
                seriesTemp.ItemsSource = points;
                seriesVibration.ItemsSource = pointsV;
            }
            // Temperature limits use the converted values and the report's unit, as in the
            // temperature-only chart.
            if (_Report.TemperatureAlarmList != null && _Report.TemperatureAlarmList.Count() > 0)
            {
                foreach (var item in _Report.TemperatureAlarmList)
                {
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation line = new LineAnnotation();
                        line.Text = Properties.Resources.l_062 + " : " + _Report.GetStringTemperature(item.L) + _Report.GetTemperatureUnit();
                        line.YAxisKey = "Temp";
                        line.Y = _Report.GetTemperature(item.L); ;
                        line.Type = LineAnnotationType.Horizontal;
                        line.Color = OxyColor.FromRgb(0, 0, 255);
                        line.LineStyle = LineStyle.Solid;
                        line.TextMargin = 490;
                        plotModel.Annotations.Add(line);
                        if (AppServer.AppLanguage == "en-US")
                        {
                            line.TextMargin = 440;
                        }
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation line = new LineAnnotation();
                        line.Text = Properties.Resources.l_063 + " : " + _Report.GetStringTemperature(item.H) + _Report.GetTemperatureUnit();
                        line.YAxisKey = "Temp";
                        line.Y = _Report.GetTemperature(item.H); ;
                        line.Type = LineAnnotationType.Horizontal;
                        line.Color = OxyColor.FromRgb(0, 0, 255);
                        line.LineStyle = LineStyle.Solid;
                        line.TextMargin = 490;
                        plotModel.Annotations.Add(line);
                        if (AppServer.AppLanguage == "en-US")
                        {
                            line.TextMargin = 440;
                        }
                    }
                }
            }
            // Vibration limits are plotted as stored, against the right-hand axis.
            if (_Report.VibrationAlarmList != null && _Report.VibrationAlarmList.Count() > 0)
            {
                foreach (var item in _Report.VibrationAlarmList)
                {
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation line = new LineAnnotation();
                        line.Text = Properties.Resources.l_064 + " : " + item.L.ToString() + "g";
                        line.YAxisKey = "V";
                        line.Y = item.L; ;
                        line.Type = LineAnnotationType.Horizontal;
                        line.Color = OxyColor.FromRgb(0, 0, 0);
                        line.LineStyle = LineStyle.Solid;
                        line.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                        plotModel.Annotations.Add(line);
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation line = new LineAnnotation();
                        line.Text = Properties.Resources.l_065 + " : " + item.H.ToString() + "g";
                        line.YAxisKey = "V";
                        line.Y = item.H; ;
                        line.Type = LineAnnotationType.Horizontal;
                        line.Color = OxyColor.FromRgb(0, 0, 0);
                        line.LineStyle = LineStyle.Solid;
                        line.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                        plotModel.Annotations.Add(line);
                    }
                }
            }
            // Up to six numbered mark lines are attached to the temperature axis; later marks are
            // ignored.
            if (markList.Count > 0)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[0]);
                line.YAxisKey = "Temp";
                line.Text = "1";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 1)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[1]);
                line.YAxisKey = "Temp";
                line.Text = "2";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 2)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[2]);
                line.YAxisKey = "Temp";
                line.Text = "3";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 3)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[3]);
                line.YAxisKey = "Temp";
                line.Text = "4";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 4)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[4]);
                line.YAxisKey = "Temp";
                line.Text = "5";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }
            if (markList.Count > 5)
            {
                LineAnnotation line = new LineAnnotation();
                line.X = DateTimeAxis.ToDouble(markList[5]);
                line.YAxisKey = "Temp";
                line.Text = "6";
                line.Type = LineAnnotationType.Vertical;
                line.Color = OxyColor.FromRgb(0, 128, 0);
                line.TextOrientation = AnnotationTextOrientation.Horizontal;
                line.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                line.StrokeThickness = 3;
                line.LineStyle = LineStyle.None;
                plotModel.Annotations.Add(line);
            }

            // Only the temperature axis is fitted to the data and limits; the vibration axis gets
            // a fixed range below.
            double Pic_min = _Report.T_Min;
            double Pic_max = _Report.T_Max;
            if (_Report.TemperatureAlarmList != null)
            {
                foreach (var item in _Report.TemperatureAlarmList)
                {
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None && item.L < Pic_min)
                    {
                        Pic_min = item.L;
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None && item.H > Pic_max)
                    {
                        Pic_max = item.H;
                    }
                }
            }
            if (Pic_min == DeviceConfig.Temperature_None) Pic_min = double.NaN;
            if (Pic_max == DeviceConfig.Temperature_None) Pic_max = double.NaN;

            if (!double.IsNaN(Pic_max) && !double.IsNaN(Pic_min))
            {
                // Same ten percent padding on each side; a zero span or a missing extreme leaves
                // the temperature axis on automatic range.
                var span = Math.Abs(Pic_max - Pic_min);
                if (span > 0)
                {
                    dataAxisTemp.Minimum = (float)Pic_min - (float)(span * 0.1);
                    dataAxisTemp.Maximum = (float)Pic_max + (float)(span * 0.1);
                }
            }

            // The vibration axis is pinned to 0 to 28 g whatever the data or limits, so readings
            // or limit lines above 28 g fall beyond the top of the plot.
            dataAxisV.Minimum = 0;
            dataAxisV.Maximum = 28;

            // Same fixed 700 by 350 export size as the single-axis charts.
            PngExporter pngExporter = new PngExporter() { Width = 700, Height = 350 };
            pngExporter.ExportToFile(plotModel, path);
            // outFilePath points to chart.png, which may also be the file the temperature-only
            // chart wrote.
            outFilePath = path;
            return path;
        }

    }
}
