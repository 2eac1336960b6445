/*
 * Starts two WMI event watchers, one for creation and one for deletion of
 * Win32_USBControllerDevice instances, and stops them on request. EventArrived is raised on a WMI
 * thread, not the UI thread, so a handler must marshal to the dispatcher before it touches
 * controls. Neither method throws: failures are only logged.
 */
using System;
using System.Management;
using VibrationManage.Utils;

namespace VibrationManage.Services
{
    /// <summary>
    /// Watches WMI for USB controller devices being created or deleted. Both watchers may share one
    /// handler, which tells the events apart by their class name.
    /// </summary>
    public class USBWatcherService
    {
        private ManagementEventWatcher _InsertWatcher;
        private ManagementEventWatcher _RemoveWatcher;

        public void AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                // WITHIN makes WMI poll at this interval, so an event can arrive up to
                // withinInterval after the device was plugged in or removed.
                _InsertWatcher = new ManagementEventWatcher(new WqlEventQuery("__InstanceCreationEvent", withinInterval, "TargetInstance ISA 'Win32_USBControllerDevice'"));
                _InsertWatcher.EventArrived += usbInsertHandler;
                _InsertWatcher.Start();

                _RemoveWatcher = new ManagementEventWatcher(new WqlEventQuery("__InstanceDeletionEvent", withinInterval, "TargetInstance ISA 'Win32_USBControllerDevice'"));
                _RemoveWatcher.EventArrived += usbRemoveHandler;
                _RemoveWatcher.Start();
            }
            catch (Exception ex)
            {
                // If the second watcher fails, this also stops the first one, so no half-started
                // pair keeps running.
                RemoveUSBEventWatcher();
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " AddUSBEventWatcher => " + ex.Message);
            }
        }

        public void RemoveUSBEventWatcher()
        {
            try
            {
                if (_InsertWatcher != null)
                {
                    _InsertWatcher.Stop();
                    // Nulling the fields lets Remove be called twice, or before Add, without
                    // error.
                    _InsertWatcher = null;
                }
                if (_RemoveWatcher != null)
                {
                    _RemoveWatcher.Stop();
                    _RemoveWatcher = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " RemoveUSBEventWatcher => " + ex.Message);
            }
        }
    }
}
