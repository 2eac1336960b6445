/*
 * Drives the window's part of the device session: connection, disconnection, device identity,
 * configuration read and configuration save. Each success handler asks _AppServer for the next
 * item, so a connection leads to GetDeviceInfo, valid info leads to GetDeviceConfig, and a config
 * leads to GetReport unless IsOnlyReadConfig is set. Every handler first sets the calling thread's
 * cultures, then queues its control updates through Dispatcher.BeginInvoke, because the handlers
 * may be called off the UI thread. The handlers share _Device, IsOnlyReadConfig and the _loading
 * indicator, which each failure path collapses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Data.SQLite;
using System.Globalization;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VibrationManage.Model;
using VibrationManage.Properties;
using VibrationManage.WpfControls;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TextBox = System.Windows.Controls.TextBox;

namespace VibrationManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        #region 系统事件和初始化

        private void OnDeviceConnected()
        {
            // The culture is set on the calling thread so that Properties.Resources strings looked
            // up outside the dispatcher block, such as those passed to SetStatus below, resolve in
            // AppLanguage.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            // BeginInvoke only queues the block and does not wait, so the status calls and the
            // sleep below may run before these controls change.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                labConnectStatus.Content = Properties.Resources.l_136; 
                btnConfig.IsEnabled = true;
                btnReadConfig.IsEnabled = true;
                btnSaveConfig.IsEnabled = true;
                btnConfigTemp.IsEnabled = true;
                btnConfigTempOpen.IsEnabled = true;
                btnDisConnection.Visibility = Visibility.Visible;
                _loading.Visibility = Visibility.Visible;
            }), null);

            SetStatus(Properties.Resources.l_137);
            // Blocks the calling thread for one second so the first status message stays visible
            // before it is replaced and device info is requested.
            Thread.Sleep(1000);
            SetStatus(Properties.Resources.l_138);
            // Starts the chain of requests; config and report are asked for only after valid info
            // arrives.
            _AppServer.GetDeviceInfo();
        }
        private void OnDeviceDisconnected()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Resets the identity panel to its not-connected look and clears the statistics
                // with null before the buttons are disabled.
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/NotConnected.png")); ;
                labDeviceType.Content = "";
                labID.Content = "--";
                labFirmwareVersion.Content = "--";
                ShowStatistical(null);

                labConnectStatus.Content = Properties.Resources.l_139;
                btnConfig.IsEnabled = false;
                btnReadConfig.IsEnabled = false;
                btnSaveConfig.IsEnabled = false;
                btnConfigTemp.IsEnabled = false;
                btnConfigTempOpen.IsEnabled = false;
                btnDisConnection.Visibility = Visibility.Hidden;
                _loading.Visibility = Visibility.Collapsed;
                // Switches back to menu 0 when the report or config panel is showing.
                if (gReport.Visibility == Visibility.Visible || gConfig.Visibility == Visibility.Visible)
                {
                    ShowMenu(0);
                }
            }), null);
            // Cleared on the calling thread, not inside the queued block, so it can happen before
            // the UI reset above has run.
            _Device = null;
            SetStatus(Properties.Resources.l_140);
            System.Threading.Thread.Sleep(1000);
            // The extra status message is shown only when IsUseRemoveDevice is false.
            if (!_AppServer.IsUseRemoveDevice)
            {
                SetStatus(Properties.Resources.l_264);
            }
        }
        /// <summary>
        /// Receives the identity of the connected logger. A null device or an Unknown type stops
        /// the chain here and hides the loading indicator; config is never requested.
        /// </summary>
        private void OnDeviceInfoReceived(Device device)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (device == null || device.DType == DeviceType.Unknown)
                {
                    SetStatus(Properties.Resources.l_141);
                    labDeviceType.Content = Properties.Resources.l_141;
                    labID.Content = "--";
                    labFirmwareVersion.Content = "--";
                    ToastWin.Show(Properties.Resources.l_257);
                    _loading.Visibility = Visibility.Collapsed;
                    return;
                }
                // The neutral build uses one generic image and the bare type name; other builds
                // load an image named after the DType value and prefix the label.
                if (AppServer.IsNeutralVersion)
                {
                    imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Connected.png"));
                    labDeviceType.Content = Device.GetDeviceTypeName(device.DType);
                }
                else
                {
                    imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/" + device.DType + ".png"));
                    labDeviceType.Content = "SYBEZO-" + Device.GetDeviceTypeName(device.DType);
                }
                labID.Content = device.ID;
                try
                {
                    // Inserts a dot after the first digit, so a FirmwareVersion of 123 is shown as
                    // 1.23; if Substring throws, for example on an empty string, the catch shows
                    // the unformatted text.
                    labFirmwareVersion.Content = device.FirmwareVersion.ToString().Substring(0, 1) + "." + device.FirmwareVersion.ToString().Substring(1);
                }
                catch (Exception)
                {
                    labFirmwareVersion.Content = device.FirmwareVersion.ToString();
                }
                // Keeps a Clone of the device instead of the passed reference, and sets it only
                // after the checks above pass.
                _Device = (Device)device.Clone();
                SetStatus(Properties.Resources.l_143);
                // Config is requested from inside the dispatcher block, so it starts only after
                // the identity fields are filled.
                _AppServer.GetDeviceConfig();
            }), null);
        }
        private void OnDeviceConfigReceived(DeviceConfig config)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A null config hides the loading indicator and stops the chain, so no report is
                // requested and no buttons are changed.
                if (config == null)
                {
                    _loading.Visibility = Visibility.Collapsed;
                    return;
                }
                ShowConfig(config);
                ShowConfigTemp();
                // A config-only read ends here: the flag is reset so the next config continues to
                // the report, and the read and save buttons are enabled again.
                if (IsOnlyReadConfig)
                {
                    IsOnlyReadConfig = false;
                    SetStatus(Properties.Resources.l_251);
                    ToastWin.Show(Properties.Resources.l_251);
                    btnReadConfig.IsEnabled = true;
                    btnSaveConfig.IsEnabled = true;
                    return;
                }
                SetStatus(Properties.Resources.l_144);
                // Only reached when IsOnlyReadConfig was false, which continues the connection
                // sequence into the report.
                _AppServer.GetReport();
            }), null);
        }
        private void OnDeviceConfigSaved(bool status)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The status bar and the toast always show the same success or failure message.
                if (status)
                {
                    SetStatus(Properties.Resources.l_145);
                    ToastWin.Show(Properties.Resources.l_145);
                }
                else
                {
                    SetStatus(Properties.Resources.l_147);
                    ToastWin.Show(Properties.Resources.l_147);
                }
                // Both buttons are enabled again whatever the outcome, so a failed save can be
                // retried.
                btnSaveConfig.IsEnabled = true;
                btnReadConfig.IsEnabled = true;
            }), null);
        }
        #endregion
    }
}
