/*
 * Shows several stored reports in one window. The constructor replaces whatever is in gdChart with
 * a new MultTempV chart. It then passes that chart the AppServer, the report list and showUnit,
 * which this window only stores.
 */
using System.Collections.Generic;
using System.Windows;
using VibrationManage.Model;

namespace VibrationManage
{
    /// <summary>
    /// MultReport.xaml 的交互逻辑
    /// </summary>
    public partial class MultReport : Window
    {
        public AppServer _AppServer { get; set; }
        public List<Report> _Reports { get; set; }
        public int _ShowUnit { get; set; }

        public MultReport(AppServer appServer, List<Report> reports,int showUnit)
        {
            InitializeComponent();
            _AppServer = appServer;
            _Reports = reports;
            _ShowUnit = showUnit;

            //图形            
            VibrationManage.WpfControls.Chart.MultTempV chart = new VibrationManage.WpfControls.Chart.MultTempV();
            chart.FontStyle = FontStyles.Normal;
            gdChart.Children.Clear();
            gdChart.Children.Add(chart);

            chart.CreateChart(_AppServer, _Reports, _ShowUnit);
        }
    }
}
