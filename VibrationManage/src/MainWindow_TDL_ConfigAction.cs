/*
 * Runs the configuration buttons of the main window. It saves, opens and deletes DeviceConfig
 * templates as XML files under ConfigTempFilePath, passes the form's config to
 * _AppServer.SetDeviceConfig, asks _AppServer for the device config, and loads factory defaults
 * into the form. Configs come either from GetConfig, which reads the form, or from
 * ConfigTemplateXmlSerializer. Opening a template and resetting both hand the result to ShowConfig
 * to fill the form. Template names come from the cbbConfig text, and ShowConfigTemp refills that
 * list after each save or delete and whenever the drop-down opens. The file and device handlers
 * disable their buttons while they run and report failures in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using VibrationManage.Model;
using VibrationManage.Utils;
using VibrationManage.WpfControls.Chart;
using Clipboard = System.Windows.Clipboard;

namespace VibrationManage
{
    public partial class MainWindow : System.Windows.Window
    {       
        #region 配置功能
        /// <summary>
        /// 点击打开模板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigTempOpen_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the file is read, and the finally block turns it
            // back on for every path, including the early returns.
            btnConfigTempOpen.IsEnabled = false;
            try
            {
                // The combo text is used directly as the file's base name. To match a saved
                // template it has to include the type and firmware prefix that the save handler
                // writes, for example a name like DType-FirmwareVersion-name.
                string fileName = cbbConfig.Text.Trim();
                if (string.IsNullOrEmpty(fileName))
                {
                    btnConfigTempOpen.IsEnabled = true;
                    return;
                }
                string path = ConfigTempFilePath + fileName + ".config";
                // A missing file ends the handler quietly: no message is shown and the form is
                // left unchanged.
                if (!File.Exists(path))
                {
                    btnConfigTempOpen.IsEnabled = true;
                    return;
                }
                using (StreamReader sr = new StreamReader(path))
                {
                    DeviceConfig config = (DeviceConfig)ConfigTemplateXmlSerializer.Deserialize(sr);
                    sr.Close();
                    // The serializer appends the file's alarm bands to the one the constructor made.
                    config.TemperatureAlarmList.RemoveRange(0, new DeviceConfig().TemperatureAlarmList.Count);

                    // The template's stored ID and timestamp are overwritten, so a loaded template
                    // takes the ID currently typed in txtID and the current time instead of the
                    // values saved in the file.
                    config.ID = txtID.Text;
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                    ShowConfig(config);
                    System.Windows.MessageBox.Show(Properties.Resources.l_170, Properties.Resources.l_146,
                                                   MessageBoxButton.OK, MessageBoxImage.Information,
                                                   MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_171, Properties.Resources.l_146,
                                               MessageBoxButton.OK, MessageBoxImage.Error,
                                               MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTempOpen.IsEnabled = true;
            }
        }

        /// <summary>
        /// 点击保存模板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigTemp_Click(object sender, RoutedEventArgs e)
        {
            btnConfigTemp.IsEnabled = false;
            try
            {
                // The config is taken from the form before the name dialog opens. If GetConfig
                // returns null, or no device is set, nothing is asked or written.
                DeviceConfig config = GetConfig();
                if (_Device == null || config == null)
                {
                    btnConfigTemp.IsEnabled = true;
                    return;
                }
                InputNameWindow window = new InputNameWindow();
                window.Title = Properties.Resources.l_252;
                if (!window.ShowDialog().GetValueOrDefault())
                {
                    btnConfigTemp.IsEnabled = true;
                    return;
                }
                // Names must be 1 to 10 ASCII letters or digits. For example, "Cold1" passes,
                // while "cold-1" or an 11-character name is rejected with a message.
                if (string.IsNullOrEmpty(window.OutputName) || !Regex.IsMatch(window.OutputName, @"^[0-9a-zA-Z]{1,10}$"))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.l_253, Properties.Resources.l_146,
                                                   MessageBoxButton.OK, MessageBoxImage.Information,
                                                   MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                    btnConfigTemp.IsEnabled = true;
                    return;
                }
                // The template folder is created the first time a template is saved.
                if (!Directory.Exists(ConfigTempFilePath))
                {
                    Directory.CreateDirectory(ConfigTempFilePath);
                }
                // The file name is "{DType}-{FirmwareVersion}-{name}.config". The false flag
                // overwrites an existing template of the same name without asking.
                using (StreamWriter sw = new StreamWriter(ConfigTempFilePath + _Device.DType.ToString() + "-" + _Device.FirmwareVersion.ToString() + "-" +
                                                          window.OutputName + ".config", false))
                {
                    ConfigTemplateXmlSerializer.Serialize(sw, config);
                    sw.Close();
                }
                // The combo list is reloaded so the new template can be picked at once.
                ShowConfigTemp();
                System.Windows.MessageBox.Show(Properties.Resources.l_172, Properties.Resources.l_146,
                                               MessageBoxButton.OK, MessageBoxImage.Information,
                                               MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_173, Properties.Resources.l_146,
                                               MessageBoxButton.OK, MessageBoxImage.Error,
                                               MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTemp.IsEnabled = true;
            }
        }

        /// <summary>
        /// 点击删除配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigTempDelete_Click(object sender, RoutedEventArgs e)
        {
            btnConfigTempDelete.IsEnabled = false;
            try
            {
                string fileName = cbbConfig.Text.Trim();
                if (string.IsNullOrEmpty(fileName))
                {
                    btnConfigTempDelete.IsEnabled = true;
                    return;
                }
                // The user must confirm with Yes before anything is removed. The prompt shows the
                // file name formatted into the l_260 text.
                if (System.Windows.MessageBox.Show(string.Format(Properties.Resources.l_260, fileName),
                                                   Properties.Resources.l_146,
                                                   MessageBoxButton.YesNo,
                                                   MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    btnConfigTempDelete.IsEnabled = true;
                    return;
                }
                if (string.IsNullOrEmpty(fileName))
                {
                    btnConfigTempDelete.IsEnabled = true;
                    return;
                }
                // The path is built the same way as in the open handler, from the combo text plus
                // ".config".
                string path = ConfigTempFilePath + fileName + ".config";
                // A missing file is not treated as an error: the list is still refreshed and the
                // same message is shown as after a real deletion.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                ShowConfigTemp();
                System.Windows.MessageBox.Show(Properties.Resources.l_261, Properties.Resources.l_146,
                                               MessageBoxButton.OK, MessageBoxImage.Information,
                                               MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_262, Properties.Resources.l_146,
                                               MessageBoxButton.OK, MessageBoxImage.Error,
                                               MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTempDelete.IsEnabled = true;
            }
        }

        /// <summary>
        /// 点击保存选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveConfig_Click(object sender, RoutedEventArgs e)
        {
            // Both device buttons are disabled together so a read and a write cannot be started at
            // the same time from here.
            btnSaveConfig.IsEnabled = false;
            btnReadConfig.IsEnabled = false;
            try
            {
                // When the loaded report stopped in Internal mode, the user is asked to confirm
                // before the config is sent. Answering No leaves the device untouched.
                if (_Report != null && _Report.StopMode == StopMode.Internal)
                {
                    if (System.Windows.MessageBox.Show(Properties.Resources.l_460, Properties.Resources.l_146,
                                                       MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        btnSaveConfig.IsEnabled = true;
                        btnReadConfig.IsEnabled = true;
                        return;
                    }
                }
                DeviceConfig config = GetConfig();
                if (config == null)
                {
                    btnSaveConfig.IsEnabled = true;
                    btnReadConfig.IsEnabled = true;
                    return;
                }
                // On success this method does not turn the two buttons back on. Only the early
                // returns and the catch block do that.
                _AppServer.SetDeviceConfig(config);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_174, Properties.Resources.l_146,
                                               MessageBoxButton.OK, MessageBoxImage.Error,
                                               MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                btnSaveConfig.IsEnabled = true;
                btnReadConfig.IsEnabled = true;
            }
        }

        /// <summary>
        /// 点击读取配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadConfig_Click(object sender, RoutedEventArgs e)
        {
            btnReadConfig.IsEnabled = false;
            btnSaveConfig.IsEnabled = false;
            try
            {
                // The flag is raised before the request is made, and it is cleared again only if
                // the request throws here.
                IsOnlyReadConfig = true;
                SetStatus(Properties.Resources.l_143);
                // This method does not turn the buttons back on after a successful request. Only
                // the catch block does that.
                _AppServer.GetDeviceConfig();
            }
            catch (Exception ex)
            {
                IsOnlyReadConfig = false;
                System.Windows.MessageBox.Show(Properties.Resources.l_250, Properties.Resources.l_146,
                                               MessageBoxButton.OK, MessageBoxImage.Error,
                                               MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                btnReadConfig.IsEnabled = true;
                btnSaveConfig.IsEnabled = true;
            }
        }

        /// <summary>
        /// 点击恢复出厂设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDefaultConfig_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is changed unless the user answers Yes.
            if (System.Windows.MessageBox.Show(Properties.Resources.l_175,
                                               Properties.Resources.l_146, MessageBoxButton.YesNo,
                                               MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            // _Device must be non-null here, because its DType is read below.
            DeviceConfig config = new DeviceConfig(_Device);
            config.ID = txtID.Text;
            // Whatever alarm list the constructor produced is replaced by a single band built from
            // fixed arguments.
            config.TemperatureAlarmList = new List<AlarmSetting>();
            config.TemperatureAlarmList.Add(new AlarmSetting(true, 2, true, 8, (int)TemperatureAlarmType.Persistent, 600, (int)TemperatureAlarmType.Persistent, 600));
            // TDL06 devices only get a description. Every other type also gets RepeateStart set to
            // 1 and a different description.
            if (_Device.DType == DeviceType.TDL06)
            {
                config.Description = Properties.Resources.l_254;
            }
            else
            {
                config.RepeateStart = 1;
                config.Description = Properties.Resources.l_448;
            }
            // The defaults are only placed into the form here. Saving them is left to the save
            // handler.
            ShowConfig(config);
            System.Windows.MessageBox.Show(Properties.Resources.l_176, Properties.Resources.l_146,
                                           MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                           MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
        }

        /// <summary>
        /// 展开模板下拉框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbbConfig_DropDownOpened(object sender, EventArgs e)
        {
            // The template list is reread each time the drop-down opens, so files added or removed
            // outside this window show up.
            ShowConfigTemp();
        }
        #endregion
        }
}
