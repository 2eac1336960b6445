/*
 * Draws a report's recorded temperature and vibration as an OxyPlot chart inside a WPF user
 * control. A caller passes a server and a report to CreateChart, which stores them in the public
 * fields and calls one of three builders. Each builder reads those fields and makes a new
 * PlotModel with a time axis, value axes, line series, dashed alarm-limit lines and numbered
 * vertical mark lines. It assigns that model to Model only as its last step, so an exception
 * during building, which CreateChart catches and logs, leaves the previous Model in place. The
 * builders are public but need both fields set first.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage.WpfControls.Chart
{
    /// <summary>
    /// TempV.xaml 的交互逻辑
    /// </summary>
    public partial class TempV : UserControl
    {
        /// <summary>
        /// Set by CreateChart before any builder runs. The builders read date formatting from it
        /// and do not check it for null themselves.
        /// </summary>
        public AppServer _AppServer;
        /// <summary>
        /// The report whose Datas, alarm lists, minimum and maximum values and unit helpers feed
        /// every builder.
        /// </summary>
        public Report _Report;
        /// <summary>
        /// Each builder replaces this as a whole with a fresh PlotModel. The private setter means
        /// only this class assigns it.
        /// </summary>
        public PlotModel Model { get; private set; }

        public TempV()
        {
            InitializeComponent();
            // The XAML binds to Model on this control, so the control is its own data context.
            DataContext = this;
        }
        /// <summary>
        /// Picks the chart by typeId: 1 charts temperature only, 2 vibration only, and any other
        /// value charts both. A null server or report returns early and leaves any earlier Model in
        /// place.
        /// </summary>
        public void CreateChart(AppServer appServer, Report report, int typeId)
        {
            try
            {
                if (appServer == null)
                {
                    return;
                }
                if (report == null)
                {
                    return;
                }
                // Both fields are stored before dispatch because the builders take no parameters
                // and reach the server and report only through these fields.
                this._AppServer = appServer;
                this._Report = report;
                // For example, typeId 0 or 3 both fall through to the combined chart.
                if (typeId == 1)
                {
                    CreateChartByTemp();
                }
                else if (typeId == 2)
                {
                    CreateChartByV();
                }
                else
                {
                    CreateChartByTempV();
                }
            }
            catch (Exception ex)
            {
                // Any exception from a builder ends here. It is logged with the class name and
                // message and is not rethrown, so the caller sees no failure and the control keeps
                // its previous chart.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " CreateChart => " + ex.Message);
            }
        }
        /// <summary>
        /// Builds a temperature-only chart from _AppServer and _Report, so CreateChart must have
        /// set both first. A value of -1000 means "no value" throughout, for readings and for alarm
        /// limits.
        /// </summary>
        public void CreateChartByTemp()
        {
            // A new model is built on each call, so no series, annotation or axis range from an
            // earlier chart carries over.
            var model = new PlotModel();
            // The title joins the device and serial IDs with a hyphen.
            model.Title = _Report.DeviceID + "-" + _Report.SerialID;
            // The subtitle shows the report's begin and end times, formatted by the server, joined
            // by a dash.
            model.Subtitle = _AppServer.GetDateTime(_Report.BeginTime) + " - " + _AppServer.GetDateTime(_Report.EndTime);

            // 图例
            model.Legends.Add(new Legend() { LegendPlacement = LegendPlacement.Outside, LegendPosition = LegendPosition.TopRight, LegendOrientation = LegendOrientation.Horizontal });
            //X轴坐标
            var xaxis = new DateTimeAxis();
            // Each space in the date-time format becomes a line break, so date and time stack
            // under each tick instead of crowding the axis.
            xaxis.StringFormat = _AppServer.GetDateTimeFormat().Replace(" ", " \n  ");
            // No Minimum or Maximum is ever set on the time axis, so OxyPlot fits it to the
            // plotted data.
            xaxis.MajorGridlineStyle = LineStyle.Dash;
            xaxis.IsPanEnabled = true;
            xaxis.IsZoomEnabled = true;
            //温度
            var tempaxis = new LinearAxis();
            // The key links this axis to tempSeries and the temperature alarm lines. Any series or
            // annotation meant for it must use exactly this string.
            tempaxis.Key = "Temp";
            // The unit in the title comes from the same report helper as the tracker text and
            // alarm labels, so all three agree.
            tempaxis.Title = Properties.Resources.l_075 + "(" + _Report.GetTemperatureUnit() + ")";
            tempaxis.Position = AxisPosition.Left;
            tempaxis.AxisTitleDistance = 2;
            tempaxis.MajorGridlineStyle = LineStyle.Dash;
            // Only the time axis pans and zooms. The value axes stay fixed, so the padded range
            // set at the end is kept.
            tempaxis.IsPanEnabled = false;
            tempaxis.IsZoomEnabled = false;
            //标记
            var markaxis = new LinearAxis();
            // A second left-hand value axis carries the vertical mark annotations. At the end of
            // the method it gets the same bounds as the temperature axis, so the two scales line
            // up.
            markaxis.Key = "Mark";
            markaxis.Position = AxisPosition.Left;

            // Series set no XAxisKey, so they use the model's default horizontal axis. This
            // DateTimeAxis is the only horizontal one.
            model.Axes.Add(xaxis);
            model.Axes.Add(tempaxis);
            model.Axes.Add(markaxis);

            //温度折线
            var tempSeries = new LineSeries();
            // Must match tempaxis.Key exactly for the series to plot against the temperature
            // scale.
            tempSeries.YAxisKey = "Temp";
            tempSeries.Title = Properties.Resources.l_075;
            // In OxyPlot's tracker format, {2} is the X value (the time) and {4} is the Y value,
            // shown with at most one decimal.
            tempSeries.TrackerFormatString = "{2}\n{0}: {4:0.#}" + _Report.GetTemperatureUnit();
            // Blue is shared with the temperature alarm lines, so the limits visibly belong to
            // this series.
            tempSeries.Color = OxyColor.FromRgb(0, 0, 255);
            //标记折线
            var markSeries = new LineSeries();
            // markSeries is never given points. Its title and green color match the vertical mark
            // lines drawn later.
            markSeries.Title = Properties.Resources.l_219;
            markSeries.YAxisKey = "Mark";
            markSeries.Color = OxyColor.FromRgb(0, 128, 0);
            model.Series.Add(tempSeries);
            model.Series.Add(markSeries);
           
            // Filled in the same loop that builds the points, so marks keep data order and use the
            // same time conversion as the points.
            List<DateTime> markList = new List<DateTime>();
            // Rows without a temperature reading are dropped before plotting, so the line joins
            // across them instead of breaking. This also means the NaN branch below is never taken
            // here.
            List<TerminalData> list = _Report.Datas.Where(a => a.Temperature != DeviceConfig.Temperature_None).ToList();
            // With no usable readings, tempSeries gets no ItemsSource and draws nothing, but alarm
            // lines and the axis range are still set up.
            if (list.Count > 0)
            {
                List<DataPoint> dTemp = new List<DataPoint>();
                for (int i = 0; i < list.Count; i++)
                {
                    var data = list[i];
                    // Readings are converted to the report's temperature unit before plotting, so
                    // they match the axis title and the alarm lines.
                    dTemp.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature != DeviceConfig.Temperature_None ? _Report.GetTemperature(data.Temperature) : double.NaN));
                    // Only Mark and MarkAlarm rows become vertical mark lines, in data order.
                    if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                    {
                        // The mark time uses the same conversion as the data point, so the
                        // vertical line sits exactly on that reading.
                        markList.Add(DateTimeUtil.GetDateTime(data.CreateTime));
                    }
                }
                // The list is assigned once, after the loop. OxyPlot connects the points in list
                // order, which is the order of _Report.Datas.
                tempSeries.ItemsSource = dTemp;
            }
            // Each alarm entry can add up to two dashed lines: one for the low limit and one for
            // the high limit. A limit is drawn only when it is enabled and not -1000.
            if (_Report.TemperatureAlarmList != null && _Report.TemperatureAlarmList.Count() > 0)
            {
                // Each entry is checked on its own, so several entries can add several pairs of
                // lines.
                foreach (var item in _Report.TemperatureAlarmList)
                {
                    // Example: L_Enable true with a valid L of 5 draws a line at
                    // GetTemperature(5), labeled with GetStringTemperature(5) and the unit. With
                    // L_Enable false nothing is drawn, even with a valid L.
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation l = new LineAnnotation();
                        l.Text = Properties.Resources.l_062 + " : " + _Report.GetStringTemperature(item.L) + _Report.GetTemperatureUnit();
                        l.YAxisKey = "Temp";
                        // Y goes through GetTemperature like the readings do, so the line sits on
                        // the same scale as tempSeries.
                        l.Y = _Report.GetTemperature(item.L);
                        l.Type = LineAnnotationType.Horizontal;
                        l.Color = OxyColor.FromRgb(0, 0, 255);
                        l.LineStyle = LineStyle.Dash;
                        // A large text margin moves the label away from the default end of the
                        // line. The margin is changed after Add, which still takes effect because
                        // the same object is changed.
                        l.TextMargin = 860;
                        model.Annotations.Add(l);
                        // English labels get a smaller margin than other languages.
                        if (AppServer.AppLanguage == "en-US")
                        {
                            l.TextMargin = 820;
                        }
                    }
                    // The high limit is handled like the low one, with its own label resource. One
                    // entry can draw both.
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation l = new LineAnnotation();
                        l.Text = Properties.Resources.l_063 + " : " + _Report.GetStringTemperature(item.H) + _Report.GetTemperatureUnit();
                        l.YAxisKey = "Temp";
                        l.Y = _Report.GetTemperature(item.H);
                        l.Type = LineAnnotationType.Horizontal;
                        l.Color = OxyColor.FromRgb(0, 0, 255);
                        l.LineStyle = LineStyle.Dash;
                        l.TextMargin = 860;
                        model.Annotations.Add(l);
                        if (AppServer.AppLanguage == "en-US")
                        {
                            l.TextMargin = 820;
                        }
                    }
                }
            }
            // Marks are drawn as vertical lines numbered 1 to 6 in the order they occur. Any marks
            // after the sixth are not drawn.
            if (markList.Count > 0)
            {
                // Each mark gets its own annotation object. The six blocks below differ only in
                // the index read and the label text.
                LineAnnotation l = new LineAnnotation();
                // Vertical annotations take X as OxyPlot's double time value, so the DateTime is
                // converted with the same helper the data points use.
                l.X = DateTimeAxis.ToDouble(markList[0]);
                // Mark lines bind to the Mark axis rather than the temperature axis.
                l.YAxisKey = "Mark";
                // The label is the mark's position in markList. A MarkAlarm row is numbered the
                // same way as a plain Mark row.
                l.Text = "1";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left; 
                // A thick solid line keeps marks apart from the dashed alarm limits.
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            // Each block is guarded by a count check, so markList[1] here, and the indexes in the
            // blocks that follow, never go past the end of the list.
            if (markList.Count > 1)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[1]);
                l.YAxisKey = "Mark";
                l.Text = "2";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            // Example: with three marks, only the checks for Count > 0, > 1 and > 2 pass, giving
            // lines labeled 1, 2 and 3.
            if (markList.Count > 2)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[2]);
                l.YAxisKey = "Mark";
                l.Text = "3";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 3)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[3]);
                l.YAxisKey = "Mark";
                l.Text = "4";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 4)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[4]);
                l.YAxisKey = "Mark";
                l.Text = "5";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            // A seventh or later mark stays in markList, but no block reads it.
            if (markList.Count > 5)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[5]);
                l.YAxisKey = "Mark";
                l.Text = "6";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }

            // The axis range is widened so that enabled alarm limits fall inside the visible area
            // even when no reading reaches them.
            var mintemp = _Report.T_Min;
            var maxtemp = _Report.T_Max;
            // When TemperatureAlarmList is null, the loop is skipped and the report's own minimum
            // and maximum are used unchanged.
            if (_Report.TemperatureAlarmList != null)
            {
                foreach (var alarm in _Report.TemperatureAlarmList)
                {
                    // Example: T_Min 2, T_Max 8 and an enabled low limit of 0 give mintemp 0, so
                    // the span becomes 8 and the axis runs from -0.8 to 8.8. A disabled limit, or
                    // one equal to -1000, changes nothing.
                    if (alarm.L_Enable && alarm.L != DeviceConfig.Temperature_None && alarm.L < mintemp)
                    {
                        mintemp = alarm.L;
                    }

                    // A high limit only raises maxtemp. One at or below T_Max is already inside
                    // the range and changes nothing.
                    if (alarm.H_Enable && alarm.H != DeviceConfig.Temperature_None && alarm.H > maxtemp)
                    {
                        maxtemp = alarm.H;
                    }
                }
            }
            // A -1000 left after the alarm pass means there is no minimum or maximum. NaN then
            // skips the manual range, and OxyPlot picks the range automatically.
            if (mintemp == DeviceConfig.Temperature_None)
            {
                // If T_Min itself is -1000, no limit above -1000 can replace it, so it stays -1000
                // and becomes NaN here.
                mintemp = double.NaN;
            }
            if (maxtemp == DeviceConfig.Temperature_None)
            {
                maxtemp = double.NaN;
            }
            if (!double.IsNaN(maxtemp) && !double.IsNaN(mintemp))
            {
                // Math.Abs keeps the span non-negative even if the minimum is above the maximum.
                var span = Math.Abs(maxtemp - mintemp);
                // When the range is zero, as with a single reading and no limits, no manual range
                // is set. Setting one would collapse the axis to a single value.
                if (span > 0)
                {
                    // 10% of the span is added as padding on each side. For example, with min 2
                    // and max 8 the span is 6, so the axis runs from 1.4 to 8.6.
                    tempaxis.Minimum = (float)mintemp - (float)(span * 0.1);
                    // The values are cast to float before the padding is subtracted or added, so
                    // the bounds carry single-precision rounding.
                    tempaxis.Maximum = (float)maxtemp + (float)(span * 0.1);
                    // The Mark axis gets identical bounds, so mark lines and temperature share one
                    // vertical scale.
                    markaxis.Minimum = (float)mintemp - (float)(span * 0.1);
                    markaxis.Maximum = (float)maxtemp + (float)(span * 0.1);
                }
            }

            // Assigned last, so an exception anywhere above leaves the previous Model untouched.
            this.Model = model;
        }
        /// <summary>
        /// Builds a vibration-only chart in g. The source depends on the recording mode.
        /// </summary>
        public void CreateChartByV()
        {
            // Follows the same steps as the temperature chart, but with a vibration axis keyed
            // "V", a black series and no unit conversion.
            var model = new PlotModel();
            model.Title = _Report.DeviceID + "-" + _Report.SerialID;
            model.Subtitle = _AppServer.GetDateTime(_Report.BeginTime) + " - " + _AppServer.GetDateTime(_Report.EndTime);

            // 图例
            model.Legends.Add(new Legend() { LegendPlacement = LegendPlacement.Outside, LegendPosition = LegendPosition.TopRight, LegendOrientation = LegendOrientation.Horizontal });
            //X轴坐标
            var xaxis = new DateTimeAxis();
            xaxis.StringFormat = _AppServer.GetDateTimeFormat().Replace(" ", " \n  ");
            xaxis.MajorGridlineStyle = LineStyle.Dash;
            xaxis.IsPanEnabled = true;
            xaxis.IsZoomEnabled = true;
            //振动g
            var vaxis = new LinearAxis();
            // The series and the vibration alarm lines find this axis through the key "V".
            vaxis.Key = "V";
            // The vibration axis sets no position, so OxyPlot puts it on the left by default.
            vaxis.Title = Properties.Resources.l_076 + "(g)";
            vaxis.MajorGridlineStyle = LineStyle.Dash;
            vaxis.IsPanEnabled = false;
            vaxis.IsZoomEnabled = false;
            //标记
            var markaxis = new LinearAxis();
            markaxis.Key = "Mark";
            markaxis.Position = AxisPosition.Left;


            model.Axes.Add(xaxis);
            model.Axes.Add(vaxis);
            model.Axes.Add(markaxis);

            //振动折线
            var vSeries = new LineSeries();
            vSeries.Title = Properties.Resources.l_076;
            vSeries.YAxisKey = "V";
            vSeries.TrackerFormatString = "{2}\n{0}: {4:0.#}g";
            // Black is shared with the vibration alarm lines.
            vSeries.Color = OxyColor.FromRgb(0, 0, 0);//R:0 G:0 B:0 A:255 
            //标记折线
            var markSeries = new LineSeries();
            markSeries.Title = Properties.Resources.l_219;
            markSeries.YAxisKey = "Mark";
            markSeries.Color = OxyColor.FromRgb(0, 128, 0);
            model.Series.Add(vSeries);
            model.Series.Add(markSeries);
            
            List<DateTime> markList = new List<DateTime>();
            // In trigger mode the points come from the trigger events, and no mark lines are
            // collected. In every other mode the points come from the regular readings, which may
            // also carry marks.
            if (_Report.AccelerationMode == AccelerationMode.Trigger)
            {
                // Trigger-event rows supply only a time and a vibration value. DataTypeID is not
                // read here, so this branch never adds to markList.
                var list = _Report.AccelerationTriggerEventDatas;
                // An empty event list leaves vSeries without points. Limits and the range are
                // still applied.
                if (list.Count > 0)
                {
                    List<DataPoint> dV = new List<DataPoint>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        var data = list[i];
                        // A -1000 vibration is plotted as NaN, which OxyPlot draws as a gap in the
                        // line.
                        dV.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Vibration != DeviceConfig.Temperature_None ? data.Vibration : double.NaN));
                    }
                    vSeries.ItemsSource = dV;

                }

            }
            else
            {
                // Unlike the temperature chart, no row is filtered out here. Every reading gives a
                // point, and a missing vibration value shows as a gap.
                var list = _Report.Datas;
                if (list.Count > 0)
                {
                    List<DataPoint> dV = new List<DataPoint>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        var data = list[i];
                        dV.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Vibration != DeviceConfig.Temperature_None ? data.Vibration : double.NaN));
                        // Marks are collected only in this non-trigger branch.
                        if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                        {
                            markList.Add(DateTimeUtil.GetDateTime(data.CreateTime));
                        }
                    }
                    vSeries.ItemsSource = dV;
                }

            }

            // Vibration limits are shown in g exactly as stored, with no unit conversion, and
            // labels sit below their lines.
            if (_Report.VibrationAlarmList != null && _Report.VibrationAlarmList.Count() > 0)
            {
                foreach (var item in _Report.VibrationAlarmList)
                {
                    // A vibration limit uses the same -1000 marker and the same enable flag as a
                    // temperature limit.
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation l = new LineAnnotation();
                        // The limit value is joined into the text with default double formatting,
                        // not a report helper, so its decimals follow the stored value.
                        l.Text = Properties.Resources.l_064 + " : " + item.L + "g";
                        l.YAxisKey = "V";
                        // Y is the stored value, which matches the series, since vibration points
                        // are also plotted unconverted.
                        l.Y = item.L;
                        l.Type = LineAnnotationType.Horizontal;
                        l.Color = OxyColor.FromRgb(0, 0, 0);
                        l.LineStyle = LineStyle.Dash;
                       l.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom; 
                        model.Annotations.Add(l);
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation l = new LineAnnotation();
                        l.Text = Properties.Resources.l_065 + " : " + item.H  + "g";
                        l.YAxisKey = "V";
                        l.Y = item.H;
                        l.Type = LineAnnotationType.Horizontal;
                        l.Color = OxyColor.FromRgb(0, 0, 0);
                        l.LineStyle = LineStyle.Dash;
                        l.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                        model.Annotations.Add(l);
                    }

                }
            }
            // Marks follow the same six-line rule as in the temperature chart. In trigger mode
            // markList is empty, so none of these blocks runs.
            if (markList.Count > 0)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[0]);
                l.YAxisKey = "Mark";
                l.Text = "1";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;

                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);

            }
            if (markList.Count > 1)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[1]);
                l.YAxisKey = "Mark";
                l.Text = "2";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 2)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[2]);
                l.YAxisKey = "Mark";
                l.Text = "3";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 3)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[3]);
                l.YAxisKey = "Mark";
                l.Text = "4";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 4)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[4]);
                l.YAxisKey = "Mark";
                l.Text = "5";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 5)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[5]);
                l.YAxisKey = "Mark";
                l.Text = "6";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }

            // Same range rule as for temperature: include the enabled limits, treat -1000 as no
            // value, and pad 10% on each side when the span is non-zero.
            var minv = _Report.V_Min;
            var maxv = _Report.V_Max;
            // When VibrationAlarmList is null, V_Min and V_Max are used unchanged.
            if (_Report.VibrationAlarmList != null)
            {
                foreach (var alarm in _Report.VibrationAlarmList)
                {
                    if (alarm.L_Enable && alarm.L != DeviceConfig.Temperature_None && alarm.L < minv)
                    {
                        minv = alarm.L;
                    }

                    if (alarm.H_Enable && alarm.H != DeviceConfig.Temperature_None && alarm.H > maxv)
                    {
                        // Example: V_Min 0.5, V_Max 2.5 and an enabled high limit of 4 give maxv 4
                        // and a span of 3.5, so the axis runs from 0.15 to 4.35.
                        maxv = alarm.H;
                    }
                }
            }
            // V_Min is compared against the same -1000 marker that is used for temperature, and a
            // match turns into NaN, which leaves the range automatic.
            if (minv == DeviceConfig.Temperature_None)
            {
                minv = double.NaN;
            }
            if (maxv == DeviceConfig.Temperature_None)
            {
                maxv = double.NaN;
            }
            if (!double.IsNaN(maxv) && !double.IsNaN(minv))
            {
                var span = Math.Abs(maxv - minv);
                if (span > 0)
                {
                    vaxis.Minimum = (float)minv - (float)(span * 0.1);
                    vaxis.Maximum = (float)maxv + (float)(span * 0.1);
                    // The Mark axis mirrors the vibration axis here, which keeps the mark lines on
                    // the same scale.
                    markaxis.Minimum = (float)minv - (float)(span * 0.1);
                    markaxis.Maximum = (float)maxv + (float)(span * 0.1);
                }
            }

            // As in the temperature chart, Model changes only after every step has succeeded.
            this.Model = model;
        }
        /// <summary>
        /// Builds the combined chart. Vibration uses the left axis, while temperature and marks use
        /// the right axis.
        /// </summary>
        public void CreateChartByTempV()
        {
            // Merges the two single charts. One pass over the readings feeds both series, both
            // alarm lists are drawn, and each value axis keeps its own scale.
            var model = new PlotModel();
            model.Title = _Report.DeviceID + "-" + _Report.SerialID;
            model.Subtitle = _AppServer.GetDateTime(_Report.BeginTime) + " - " + _AppServer.GetDateTime(_Report.EndTime);

            // 图例
            model.Legends.Add(new Legend() { LegendPlacement = LegendPlacement.Outside, LegendPosition = LegendPosition.TopRight, LegendOrientation = LegendOrientation.Horizontal });
            //X轴坐标
            var xaxis = new DateTimeAxis();
            xaxis.StringFormat = _AppServer.GetDateTimeFormat().Replace(" "," \n  ");
            xaxis.MajorGridlineStyle = LineStyle.Dash;
            xaxis.IsPanEnabled = true;
            xaxis.IsZoomEnabled = true;
            //温度
            var tempaxis = new LinearAxis();
            tempaxis.Key = "Temp";
            tempaxis.Title = Properties.Resources.l_075 + "(" + _Report.GetTemperatureUnit() + ")";
            // Temperature moves to the right here so the two value axes do not overlap on the
            // left.
            tempaxis.Position = AxisPosition.Right;
            tempaxis.AxisTitleDistance = 2;
            tempaxis.MajorGridlineStyle = LineStyle.Dash;
            tempaxis.IsPanEnabled = false;
            tempaxis.IsZoomEnabled = false;
            //振动g
            var vaxis = new LinearAxis();
            // vaxis sets no Position, so it stays on the default left side while temperature and
            // marks sit on the right.
            vaxis.Key = "V";
            vaxis.Title = Properties.Resources.l_076 + "(g)";
            vaxis.MajorGridlineStyle = LineStyle.Dash;
            vaxis.IsPanEnabled = false;
            vaxis.IsZoomEnabled = false;
            //标记
            var markaxis = new LinearAxis();
            markaxis.Key = "Mark";
            // The Mark axis goes on the right with temperature because it takes the temperature
            // range at the end.
            markaxis.Position = AxisPosition.Right;


            // The order of Add only sets the order in the Axes collection. Series and annotations
            // still bind by key.
            model.Axes.Add(xaxis);
            model.Axes.Add(vaxis);
            model.Axes.Add(tempaxis);
            model.Axes.Add(markaxis);
            //振动折线
            var vSeries = new LineSeries();
            vSeries.Title = Properties.Resources.l_076;
            vSeries.YAxisKey = "V";
            vSeries.TrackerFormatString = "{2}\n{0}: {4:0.#}g";
            vSeries.Color = OxyColor.FromRgb(0, 0, 0);//R:0 G:0 B:0 A:255 
            //温度折线
            var tempSeries = new LineSeries();
            tempSeries.YAxisKey = "Temp";
            tempSeries.Title = Properties.Resources.l_075;
            // The tracker unit comes from the report, as in the temperature-only chart.
            tempSeries.TrackerFormatString = "{2}\n{0}: {4:0.#}" + _Report.GetTemperatureUnit();
            tempSeries.Color = OxyColor.FromRgb(0, 0, 255);
            //标记折线
            var markSeries = new LineSeries();
            markSeries.Title = Properties.Resources.l_219;
            markSeries.YAxisKey = "Mark";
            markSeries.Color = OxyColor.FromRgb(0, 128, 0);
            // Series are added vibration first, then temperature, then the mark series.
            model.Series.Add(vSeries);
            model.Series.Add(tempSeries);
            model.Series.Add(markSeries);
            
            List<DateTime> markList = new List<DateTime>();
            // Rows are kept only when they have a temperature. Vibration points therefore appear
            // only at those times, and a -1000 vibration still becomes a gap.
            List<TerminalData> list = _Report.Datas.Where(a => a.Temperature != DeviceConfig.Temperature_None).ToList();
            // If every row lacks a temperature, neither series gets points, even when vibration
            // values exist.
            if (list.Count > 0)
            {
                List<DataPoint> dTemp = new List<DataPoint>();
                List<DataPoint> dV = new List<DataPoint>();
                for (int i = 0; i < list.Count; i++)
                {
                    var data = list[i];
                    dTemp.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature != DeviceConfig.Temperature_None ? _Report.GetTemperature(data.Temperature) : double.NaN));
                    // Both series use the same timestamps, so they line up on the shared time
                    // axis.
                    dV.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Vibration != DeviceConfig.Temperature_None ? data.Vibration : double.NaN));
                    // Mark rows without a temperature were filtered out above, so they add no mark
                    // line in this chart.
                    if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                    {
                        markList.Add(DateTimeUtil.GetDateTime(data.CreateTime));
                    }
                }
                tempSeries.ItemsSource = dTemp;
                vSeries.ItemsSource = dV;
            }
            // The temperature limits are the same blue dashed lines as in the temperature chart,
            // now on the right-hand axis.
            if (_Report.TemperatureAlarmList != null && _Report.TemperatureAlarmList.Count() > 0)
            {
                foreach (var item in _Report.TemperatureAlarmList)
                {
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation l = new LineAnnotation();
                        l.Text = Properties.Resources.l_062 + " : " + _Report.GetStringTemperature(item.L) + _Report.GetTemperatureUnit();
                        l.YAxisKey = "Temp";
                        l.Y = _Report.GetTemperature(item.L);
                        l.Type = LineAnnotationType.Horizontal;
                        l.Color = OxyColor.FromRgb(0, 0, 255);
                        l.LineStyle = LineStyle.Dash;
                        l.TextMargin = 860;
                        model.Annotations.Add(l);
                        if (AppServer.AppLanguage == "en-US")
                        {
                            l.TextMargin = 820;
                        }
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation l = new LineAnnotation();
                        l.Text = Properties.Resources.l_063 + " : " + _Report.GetStringTemperature(item.H) + _Report.GetTemperatureUnit();
                        l.YAxisKey = "Temp";
                        l.Y = _Report.GetTemperature(item.H);
                        l.Type = LineAnnotationType.Horizontal;
                        l.Color = OxyColor.FromRgb(0, 0, 255);
                        l.LineStyle = LineStyle.Dash;
                        l.TextMargin = 860;
                        model.Annotations.Add(l);
                        if (AppServer.AppLanguage == "en-US")
                        {
                            l.TextMargin = 820;
                        }
                    }
                }
            }
            // Vibration limits bind to "V", so they are placed on the fixed 0 to 28 g scale set at
            // the end.
            if (_Report.VibrationAlarmList != null && _Report.VibrationAlarmList.Count() > 0)
            {
                foreach (var item in _Report.VibrationAlarmList)
                {
                    if (item.L_Enable && item.L != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation l = new LineAnnotation();
                        l.Text = Properties.Resources.l_064 + " : " + item.L + "g";
                        l.YAxisKey = "V";
                        l.Y = item.L;
                        l.Type = LineAnnotationType.Horizontal;
                        l.Color = OxyColor.FromRgb(0, 0, 0);
                        l.LineStyle = LineStyle.Dash;
                      l.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
 
                        model.Annotations.Add(l);
                    }
                    if (item.H_Enable && item.H != DeviceConfig.Temperature_None)
                    {
                        LineAnnotation l = new LineAnnotation();
                        l.Text = Properties.Resources.l_065 + " : " + item.H + "g";
                        l.YAxisKey = "V";
                        l.Y = item.H;
                        l.Type = LineAnnotationType.Horizontal;
                        l.Color = OxyColor.FromRgb(0, 0, 0);
                        l.LineStyle = LineStyle.Dash;
                        l.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                        model.Annotations.Add(l);
                    }

                }
            }
            // Marks bind to the Mark axis, which shares the temperature range in this chart.
            if (markList.Count > 0)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[0]);
                l.YAxisKey = "Mark";
                l.Text = "1";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left; 
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 1)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[1]);
                l.YAxisKey = "Mark";
                l.Text = "2";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 2)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[2]);
                l.YAxisKey = "Mark";
                l.Text = "3";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 3)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[3]);
                l.YAxisKey = "Mark";
                l.Text = "4";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            if (markList.Count > 4)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[4]);
                l.YAxisKey = "Mark";
                l.Text = "5";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }
            // As in the other builders, only the first six marks are drawn.
            if (markList.Count > 5)
            {
                LineAnnotation l = new LineAnnotation();
                l.X = DateTimeAxis.ToDouble(markList[5]);
                l.YAxisKey = "Mark";
                l.Text = "6";
                l.Type = LineAnnotationType.Vertical;
                l.Color = OxyColor.FromRgb(0, 128, 0);
                l.TextOrientation = AnnotationTextOrientation.Horizontal;
                l.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                l.StrokeThickness = 3;
                l.LineStyle = LineStyle.Solid;
                model.Annotations.Add(l);
            }

            // Only the temperature and Mark axes get the data-driven range. The vibration axis is
            // fixed below.
            var mintemp = _Report.T_Min;
            var maxtemp = _Report.T_Max;
            // When TemperatureAlarmList is null, T_Min and T_Max are used unchanged.
            if (_Report.TemperatureAlarmList != null)
            {
                foreach (var alarm in _Report.TemperatureAlarmList)
                {
                    if (alarm.L_Enable && alarm.L != DeviceConfig.Temperature_None && alarm.L < mintemp)
                    {
                        mintemp = alarm.L;
                    }

                    if (alarm.H_Enable && alarm.H != DeviceConfig.Temperature_None && alarm.H > maxtemp)
                    {
                        maxtemp = alarm.H;
                    }
                }
            }
            if (mintemp == DeviceConfig.Temperature_None)
            {
                mintemp = double.NaN;
            }
            if (maxtemp == DeviceConfig.Temperature_None)
            {
                maxtemp = double.NaN;
            }
            // When this branch is skipped, the Mark axis is also left on an automatic range,
            // because it gets bounds only here, together with temperature.
            if (!double.IsNaN(maxtemp) && !double.IsNaN(mintemp))
            {
                var span = Math.Abs(maxtemp - mintemp);
                if (span > 0)
                {
                    tempaxis.Minimum = (float)mintemp - (float)(span * 0.1);
                    tempaxis.Maximum = (float)maxtemp + (float)(span * 0.1);
                    markaxis.Minimum = (float)mintemp - (float)(span * 0.1);
                    markaxis.Maximum = (float)maxtemp + (float)(span * 0.1);
                }
            }
            // In this chart the vibration axis always spans 0 to 28 g, whatever the readings or
            // limits are.
            vaxis.Minimum = 0;
            // Readings or limits above 28 g fall outside this fixed scale. With panning and
            // zooming turned off for this axis, they cannot be brought into view.
            vaxis.Maximum = 28;

            // As in the other builders, Model is assigned only once every part is in place.
            this.Model = model;
        }
    }
}
