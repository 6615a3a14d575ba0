/*
 * Updates four panel and module labels from resource strings and scans for connected ProV3
 * devices. The scan path depends on the last recorded USB link flags. A CDN-only link opens an
 * "ACOCDN" sending session and raises RTS around the scan. A PRO-only link opens "PROUSB" with RTS
 * low. A PRO ST or direct link scans straight away. Results are kept in _detectedDevices and
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using Dropbox.Api;
using Dropbox.Api.Files;
using HardwareCommunicator;
using PROv3Libraries;

namespace PROv3Manager {
    public partial class MainWindow : MetroWindow {
        public void changePanelsProgramLabel(string name) {
            // A key missing from Resources gives null here, so ToString would throw.
            panels.lblProgramPanel.Text = Resources[name].ToString();
        }

        public void changeReadPanelLabel(string name) {
            panels.lblReadDevice.Text = Resources[name].ToString();
        }

        public void changeModuleProgramLabel(string name) {
            modules.lblProgramDevice.Text = Resources[name].ToString();
        }

        public void changeReadModuleLabel(string name) {
            modules.lblReadDevice.Text = Resources[name].ToString();
        }

        /// <summary>
        /// Returns null only when no link flag matches; if a scan throws, the earlier
        /// _detectedDevices value is returned.
        /// </summary>
        private List<ProV3DeviceClass> SearchConnected() {
            if(_lastCdnUsbStatus && !_lastProUsbStatus) {
                try {
                    hwSender.InitializeDeviceSendingProcess("ACOCDN");
                    var rtsUp = hwSender.SetRTS(true);
                    int i = 0;
                    // Retries until i passes 10, so up to 11 FTDI resets and 12 SetRTS calls in
                    // all.
                    while(!rtsUp) {
                        if(i > 10) {
                            break;
                        }
                        hwSender.ResetFTDI();
                        rtsUp = hwSender.SetRTS(true);
                        Thread.Sleep(10);
                        i++;
                    }
                    Thread.Sleep(25);
                    // When RTS never rose, the progress dialog is closed but the scan still runs.
                    if(!rtsUp && ProgressAlert.IsOpen) {
                        ProgressAlert.CloseAsync();
                    }
                    _detectedDevices = communicator.GetConnectedProV3Devices(ref hwSender, ref hwChecker);

                    if(_detectedDevices.Count > 0) {
                        panels.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                    } else {
                        panels.txtDevicesNotFound.Visibility = Visibility.Visible;
                    }
                    // RTS is dropped and the session finalized only if the scan did not throw.
                    rtsUp = hwSender.SetRTS(false);
                    Thread.Sleep(150);
                    hwSender.FinalizeDeviceSendingProcess();
                } catch(Exception ex) {
                    SaveToLog(ex);
                }
            } else if (!_lastCdnUsbStatus && _lastProUsbStatus) {
                try {
                    hwSender.InitializeDeviceSendingProcess("PROUSB");
                    hwSender.SetRTS(false);
                    _detectedDevices = communicator.GetConnectedProV3Devices(ref hwSender, ref hwChecker);
                } catch(Exception ex) {
                    SaveToLog(ex);
                }
            } else if (_lastProUsbSTStatus || _lastDirectUsbStatus) {
                try {
                    _detectedDevices = communicator.GetConnectedProV3Devices(ref hwSender, ref hwChecker);
                } catch(Exception ex) {
                    SaveToLog(ex);
                }
            } else {
                // Null, unlike an empty list, signals that no link was active.
                return null;
            }

            return _detectedDevices;
        }
    }
}
