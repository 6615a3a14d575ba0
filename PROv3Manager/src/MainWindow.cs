/*
 * Keeps a set of intercom devices in step with the settings typed into the window, and manages
 * firmware updates and USB adapter monitoring. The Add* builders fill the per-type entry lists
 * from the UI. The matching *Add copiers then push the first entry's values onto the devices
 * selected in a grid, so a builder must run before its copier or First() throws on an empty list.
 * Firmware searching and sending run off the UI thread behind a progress dialog. Two timers keep
 * adapter state and device lock flags current, and both share hwSender and communicator with the
 * firmware code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.IO.Ports;
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using PROv3Libraries;
using MahApps.Metro.Controls.Dialogs;

// https://stackoverflow.com/questions/30556113/view-standard-mouse-cursor

namespace PROv3Manager
{
  public partial class MainWindow
  {
    /// <summary>
    /// Rebuilds the panel entry list from scratch with one PanelEntry per device in _panelList, so
    /// entries from an earlier call never pile up. PanelAdd later reads only the first entry, so
    /// with several panels every other entry is built but not used there.
    /// </summary>
    public void AddPanel()
    {             
      // Clearing first keeps _panelEntrys the same length as _panelList after each call.
      _panelEntrys.Clear();
      foreach (var panel in _panelList)
      {
        PanelEntry entry = new PanelEntry(panel);

        // Set password in entry.Password;
        string password = panels.panelsettings.txtNewAdministratorPassword.Text;
        // Only a number from 0 to 65535 replaces the password; empty or non-numeric text keeps
        // the panel's own.
        ushort newPassword;
        if (UInt16.TryParse(password, out newPassword))
          entry.Password = newPassword;

        _panelEntrys.Add(entry);
      }
    }

    /// <summary>
    /// Works like AddPanel for the ZS panel list; PanelZSAdd reads only the first entry built here.
    /// </summary>
    public void AddPanelZS()
    {
      _panelZSEntrys.Clear();
      foreach (var panel in _panelZSList)
      {
        PanelZSEntry entry = new PanelZSEntry(panel);

        // Set password in entry.Password;
        string password = panels.panelsettings.txtNewAdministratorPassword.Text;
        // Same parsing rule as in AddPanel: only whole numbers from 0 to 65535 are accepted,
        // anything else keeps the device's password.
        ushort newPassword;
        if (UInt16.TryParse(password, out newPassword))
          entry.Password = newPassword;

        _panelZSEntrys.Add(entry);
      }
    }

    /// <summary>
    /// Works like AddPanel for the modulo list; ModuloAdd reads only the first entry built here.
    /// </summary>
    public void AddModulo()
    {
      _moduloEntrys.Clear();
      foreach (var modulo in _moduloList)
      {
        ModuloEntry entry = new ModuloEntry(modulo);

        // Set password in entry.Password;
        string password = panels.panelsettings.txtNewAdministratorPassword.Text;
        // Same parsing rule as in AddPanel: only whole numbers from 0 to 65535 are accepted,
        // anything else keeps the device's password.
        ushort newPassword;
        if (UInt16.TryParse(password, out newPassword))
          entry.Password = newPassword;

        _moduloEntrys.Add(entry);
      }
    }

    /// <summary>
    /// Builds exactly one entry, for the device passed in, so UMPROAdd always copies that device's
    /// values onto every selected unit. The password text comes from the inside-units settings
    /// view, not the panels view.
    /// </summary>
    public void AddUMPRO(ProV3UMpro4Class device)
    {
      _umproEntrys.Clear();
        umproEntry entry = new umproEntry(device);

        // Set password in entry.Password;
        string password = insideUnits.insideUnitsSettings.txtNewAdministratorPassword.Text;
        // Same parsing rule as in AddPanel: only whole numbers from 0 to 65535 are accepted,
        // anything else keeps the device's password.
        ushort newPassword;
        if (UInt16.TryParse(password, out newPassword))
          entry.Password = newPassword;

      _umproEntrys.Add(entry);
    }

    /// <summary>
    /// Builds the single multigate entry from the given device, with the password taken from the
    /// multigate settings view; MultigateAdd reads it back with First().
    /// </summary>
    public void AddMultigate(ProV3MultigateClass device)
    {
      _multigateEntrys.Clear();
        MultigateEntry entry = new MultigateEntry(device);

      // Set password in entry.Password;
      string password = multigate.multigateSettings.txtNewAdministratorPassword.Text;
      // Same parsing rule as in AddPanel: only whole numbers from 0 to 65535 are accepted,
      // anything else keeps the device's password.
      ushort newPassword;
      if (UInt16.TryParse(password, out newPassword))
        entry.Password = newPassword;

      _multigateEntrys.Add(entry);
    }

    /// <summary>
    /// Copies the first entry of the matching type onto every row selected in the relevant grid. It
    /// then rebinds the grid and loads item 0 into the settings view, so the bound list needs at
    /// least one item. Cast throws InvalidCastException if a selected row is not of the type the
    /// switch expects. A device type not listed in either switch skips both switches and still
    /// reloads item 0 from the grid's current source.
    /// </summary>
    public void DevicesAdd(ProV3DeviceClass.eDevType devType)
    {
      switch(devType)
      {
        case ProV3DeviceClass.eDevType.eDT_xPRO800:
        case ProV3DeviceClass.eDevType.eDT_xPRO800V:
          // Both xPRO800 variants share one class and one entry list, so they take the same path.
          List<ProV3xPro800Class> deviceXPro = insideUnits.dgdInsideUnits.SelectedItems.Cast<ProV3xPro800Class>().ToList();
          XPro800Add(deviceXPro);
          break;
        case ProV3DeviceClass.eDevType.eDT_MPRO7:
          List<ProV3Mpro7Class> deviceMPro = insideUnits.dgdInsideUnits.SelectedItems.Cast<ProV3Mpro7Class>().ToList();
          MonitorAdd(deviceMPro);
          break;
        case ProV3DeviceClass.eDevType.eDT_UMPRO4:
        case ProV3DeviceClass.eDevType.eDT_UPRO:
          // UMPRO4 and UPRO share ProV3UMpro4Class; UMPROAdd also stamps devType on each selected
          // device, and the second switch relies on that stamp to filter.
          List<ProV3UMpro4Class> deviceUMpro = insideUnits.dgdInsideUnits.SelectedItems.Cast<ProV3UMpro4Class>().ToList();
          UMPROAdd(devType, deviceUMpro);
          break;
        case ProV3DeviceClass.eDevType.eDT_Multigate:
          // Multigates live in their own grid, so this case handles its own rebinding and returns
          // early, which skips the inside-units refresh below.
          List<ProV3MultigateClass> deviceMultigate = multigate.dgdDevices.SelectedItems.Cast<ProV3MultigateClass>().ToList();
          MultigateAdd(deviceMultigate);
          // Load settings from first selected device
          multigate.dgdDevices.ItemsSource = _multigateList;
          multigate.dgdDevices.Items.Refresh();
          // Item 0 is the first row of the rebound list, not necessarily the first selected row.
          var multigateItem1 = multigate.dgdDevices.Items.GetItemAt(0);
          multigate.multigateSettings.SetMultigateData((ProV3MultigateClass)multigateItem1);
          return;
      }

      switch(devType)
      {
        case ProV3DeviceClass.eDevType.eDT_xPRO800:
        case ProV3DeviceClass.eDevType.eDT_xPRO800V:
          insideUnits.dgdInsideUnits.ItemsSource = _xpro800List;
          break;
        case ProV3DeviceClass.eDevType.eDT_MPRO7:
          insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
          break;
        case ProV3DeviceClass.eDevType.eDT_UMPRO4:
        case ProV3DeviceClass.eDevType.eDT_UPRO:
          // Shows only units whose DevType equals the requested type. For example, with a list
          // holding two UMPRO4 and one UPRO, a UPRO request shows one row.
          List<ProV3UMpro4Class> umproFilteredList = new List<ProV3UMpro4Class>();
          foreach (var um in _umproList)
          {
            if (um.DevType == devType)
            {
              umproFilteredList.Add(um);
            }
          }
          insideUnits.dgdInsideUnits.ItemsSource = umproFilteredList;     // this is hack because this is solution for 1st step
          break;
      }
      // Refresh and load settings from first selected device
      insideUnits.dgdInsideUnits.Items.Refresh();                         // this is for single device from panel, xpro800, mpro7 
      var item1 = insideUnits.dgdInsideUnits.Items.GetItemAt(0);        // this is for more devices from more than one panel
      // setData takes item1 by ref, so the settings view receives the grid's first item as a plain
      // object.
      insideUnits.insideUnitsSettings.setData(ref item1);
    }

    /// <summary>
    /// Writes every setting of the first monitor entry onto each listed device. Because Cast
    /// returns the same objects that sit in _monitorList, the list shown by DevicesAdd already
    /// holds the new values. An empty _monitorEntrys makes First() throw InvalidOperationException.
    /// </summary>
    public void MonitorAdd(List<ProV3Mpro7Class> devices)
    {
      MonitorEntry entry = _monitorEntrys.First();
      foreach (var device in devices)
      {
        device.Address = entry.Address;
        device.Brightness = entry.Brightness;
        device.ModeConfigFromDpsw1 = entry.ConfigFromDpsw;
        device.Color = entry.Color;
        device.ConversationVolume = entry.ConversationVolume;
        device.IntercomAddress = entry.IntercomAddress;
        device.IntercomNew = entry.IntercomNew;
        device.RingGlobalType = entry.RingGlobalType;
        device.RingingVolume = entry.RingingVolume;
        device.RingIntercomType = entry.RingIntercomType;
        device.AbilityToAutoOpening = entry.AbilityToAutoOpening;
        device.AbilityToPreview = entry.AbilityToPreview;
        device.EnableAutoOpening = entry.EnableAutoOpening;
        device.EnablePreview = entry.EnablePreview;
        device.EnableAutoCallEnd = entry.EnableAutoCallEnd;
        device.Password = entry.Password;
      }
    }

    /// <summary>
    /// Applies the first video switch entry's global address, DIP-switch mode, switch number and
    /// password to each device; First() throws if _videoSw2Entrys is empty.
    /// </summary>
    public void VideoSW2Add(List<ProV3VideoSw2Mini> devices)
    {
      VideoSW2Entry entry = _videoSw2Entrys.First();
      foreach (var device in devices)
      {
        device.AddressGlobal = entry.GlobalAddress;
        device.ModeConfigFromDpsw1 = entry.ConfigFromDpsw;
        device.SwitchNumber = entry.SwitchNumber;
        device.Password = entry.Password;
      }
    }

    /// <summary>
    /// Applies the first IO60 entry to each device; the RelayKeepOffSynchronous value lands in the
    /// device's RelayKeppOffSynchronous property.
    /// </summary>
    public void IO60Add(List<ProV3IoMiniClass> devices)
    {
      IO60Entry entry = _io60Entry.First();
      foreach (var device in devices)
      {
        device.AddressGlobal = entry.GlobalAddress;
        device.AddressIntercom = entry.IntercomAddress;
        device.ModeConfigFromDpsw1 = entry.ConfigFromDpsw;
        device.ModeOutputMode1 = entry.ModeOutputMode;
        device.ModeOutputStable1 = entry.ModeOutputStable;
        device.ModeOutputWithElock1 = entry.ModeOutputWithElock;
        device.MonostableTime = entry.MonostableTime;
        device.RelayKeppOffSynchronous = entry.RelayKeepOffSynchronous;
        device.Password = entry.Password;
      }
    }

    /// <summary>
    /// Copies the panel settings of the first entry, which is built by AddPanel, onto each panel in
    /// the list. With no entries, First() throws InvalidOperationException.
    /// </summary>
    public void PanelAdd(List<ProV3PanelClass> proV3Panels)
    {
      PanelEntry entry = _panelEntrys.First();
      foreach (var device in proV3Panels)
      {
        device.ButtonList = entry.ButtonList;
        device.ElockTime = entry.ElockTime;
        device.ElockType = entry.ElockType;
        device.InputDelay = entry.InputDelay;
        device.InputType = entry.InputType;
        device.InputRingAddress = entry.InputRingAddress;
        device.Password = entry.Password;
        device.RingTimeout = entry.RingTimeout;
        device.TalkTimeout = entry.TalkTimeout;
        device.ResetDisabled = entry.ResetDisabled;
      }
    }

    /// <summary>
    /// Same copy as PanelAdd, plus the lock-code-change and keyboard-call options that ZS panels
    /// carry.
    /// </summary>
    public void PanelZSAdd(List<ProV3PanelZSClass> proV3Panels)
    {
      PanelZSEntry entry = _panelZSEntrys.First();
      foreach (var device in proV3Panels)
      {
        device.ButtonList = entry.ButtonList;
        device.ElockTime = entry.ElockTime;
        device.ElockType = entry.ElockType;
        device.InputDelay = entry.InputDelay;
        device.InputType = entry.InputType;
        device.InputRingAddress = entry.InputRingAddress;
        device.Password = entry.Password;
        device.RingTimeout = entry.RingTimeout;
        device.TalkTimeout = entry.TalkTimeout;
        device.ResetDisabled = entry.ResetDisabled;
        device.LockCodeChange = entry.LockCodeChange;
        device.CallFromKeyboard = entry.CallFromKeyboard;
      }
    }

    /// <summary>
    /// Same copy as PanelAdd, plus volumes, voice commands, master and external power flags; the
    /// entry's ConverstationVolume feeds the device's ConversationVolume.
    /// </summary>
    public void ModuloAdd(List<ProV3ModuloClass> proV3Panels)
    {
      ModuloEntry entry = _moduloEntrys.First();
      foreach (var device in proV3Panels)
      {
        device.ButtonList = entry.ButtonList;
        device.ElockTime = entry.ElockTime;
        device.ElockType = entry.ElockType;
        device.InputDelay = entry.InputDelay;
        device.InputType = entry.InputType;
        device.InputRingAddress = entry.InputRingAddress;
        device.Password = entry.Password;
        device.RingTimeout = entry.RingTimeout;
        device.TalkTimeout = entry.TalkTimeout;
        device.ResetDisabled = entry.ResetDisabled;
        device.RingingVolume = entry.RingingVolume;
        device.ConversationVolume = entry.ConverstationVolume;
        device.VoiceCommandsEnable = entry.VoiceCommandsEnable;
        device.PanelMasterEnable = entry.PanelMasterEnable;
        device.ExternalPowerEnable = entry.ExternalPowerEnable;
      }
    }

    /// <summary>
    /// Besides copying the entry's settings, stamps each device with devType; DevicesAdd filters
    /// _umproList on that value when it rebuilds the grid.
    /// </summary>
    public void UMPROAdd(ProV3DeviceClass.eDevType devType, List<ProV3UMpro4Class> devices)
    {
      umproEntry entry = _umproEntrys.First();
      foreach (var device in devices)
      {
        device.Address = entry.Address;
        device.IntercomAddress = entry.IntercomAddress;
        device.ModeConfigFromDpsw1 = entry.ConfigFromDpsw;
        device.IntercomNew = entry.IntercomNew;
        device.RingGlobalType = entry.RingGlobalType;
        device.RingIntercomType = entry.RingIntercomType;
        device.AbilityToAutoOpening = entry.AbilityToAutoOpening;
        device.AbilityToPreview = entry.AbilityToPreview;
        device.EnableAutoOpening = entry.EnableAutoOpening;
        device.EnablePreview = entry.EnablePreview;
        device.EnableAutoCallEnd = entry.EnableAutoCallEnd;
        device.Password = entry.Password;
        device.ConversationTime = entry.ConversationTime;
        device.DevType = devType;
      }
    }

    /// <summary>
    /// Copies the first xPRO800 entry onto each device, including the F2 time and the intercom
    /// ringing address that monitors lack.
    /// </summary>
    public void XPro800Add(List<ProV3xPro800Class> devices)
    {
      XPro800Entry entry = _xpro800Entrys.First();
      foreach (var device in devices)
      {
        device.Address = entry.Address;
        device.Brightness = entry.Brightness;
        device.Color = entry.Color;
        device.ConversationVolume = entry.ConversationVolume;
        device.IntercomAddress = entry.IntercomAddress;
        device.IntercomNew = entry.IntercomNew;
        device.RingGlobalType = entry.RingGlobalType;
        device.RingingVolume = entry.RingingVolume;
        device.RingIntercomType = entry.RingIntercomType;
        device.ActiveF2Time = entry.ActiveF2Time;
        device.IntercomRingingAddress = entry.IntercomRingingAddress;
        device.Password = entry.Password;
        device.ModeConfigFromDpsw1 = entry.ConfigFromDpsw;
        device.AbilityToAutoOpening = entry.AbilityToAutoOpening;
        device.AbilityToPreview = entry.AbilityToPreview;
        device.EnableAutoOpening = entry.EnableAutoOpening;
        device.EnablePreview = entry.EnablePreview;
        device.EnableAutoCallEnd = entry.EnableAutoCallEnd;
        device.ConversationTime = entry.ConversationTime;
      }
    }

    /// <summary>
    /// Only the password is copied; no other multigate setting is written here.
    /// </summary>
    public void MultigateAdd(List<ProV3MultigateClass> devices)
    {
        MultigateEntry entry = _multigateEntrys.First();
        foreach (var device in devices)
        {
            // Here will be sendet password.
            device.Password = entry.Password;
        }
    }

    /// <summary>
    /// Searches connected devices on the thread pool behind a progress dialog, then binds the
    /// result to both device grids and sets the search button and dashboard status. If
    /// SearchConnected throws, the error is logged and the field keeps its previous value. A
    /// non-null but empty result matches none of the three branches, so the button and dashboard
    /// are left unchanged.
    /// </summary>
    public async Task GetDevicesForFirmwareUpdate()
    {
      // The wait cursor is cleared only after the dialog closes and both grids are rebound.
      Mouse.OverrideCursor = Cursors.Wait;
      ProgressAlert = await this.ShowProgressAsync((string)FindResource("sendingMessage"), (string)FindResource("searchingTitle"));
      ProgressAlert.SetProgress(0.0);

      try
      {
        // The field is assigned inside the worker lambda, so the grids below read whatever the
        // search returned.
        await Task.Run(() => { return _devicesForFirmwareUpdateList = SearchConnected(); });
      }
      catch (Exception ex)
      {
        SaveToLog(ex);
      }

      // Close is attempted only while the dialog is still open.
      if (ProgressAlert.IsOpen)
      {
        await ProgressAlert.CloseAsync();
      }

      // Setting ItemsSource to null first forces a rebind even when the same list instance is
      // assigned again.
      software.dgdDevicesForUpdate.ItemsSource = null;
      software.dgdDevicesForUpdate.ItemsSource = _devicesForFirmwareUpdateList;

      devices.dgdDevices.ItemsSource = null;
      devices.dgdDevices.ItemsSource = _devicesForFirmwareUpdateList;

      Mouse.OverrideCursor = null;

      // https://stackoverflow.com/questions/30556113/view-standard-mouse-cursor

      if (!_lastCdnUsbStatus && !_lastProUsbStatus && _devicesForFirmwareUpdateList == null)
      {
        // Both USB adapters absent and no result: the user is told, and the search button is
        // disabled.
        await this.ShowMessageAsync((string)Resources["msgTitle1"], (string)Resources["msgMessage1"]);
        software.btnSearchForFirmware.IsEnabled = false;
      }
      else if (_devicesForFirmwareUpdateList == null)
      {
        software.btnSearchForFirmware.IsEnabled = false;
        await this.ShowMessageAsync((string)Resources["msgTitle2"], (string)Resources["msgMessage2"]);
      }
      else if (noDevice() == false)
      {
        software.btnSearchForFirmware.IsEnabled = true;
        if (_lastProUsbStatus == true)
        {
          // The label changes only with the PRO USB adapter present; otherwise the label keeps its
          // current text while the tick icon still appears.
          dashboard.lblDevice.Content = Resources ["lblMoreDevices"];
        }
        dashboard.imgDeviceStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
      }
    }

    /// <summary>
    /// Runs the firmware transfer off the UI thread. Success closes the dialog and shows the
    /// finished message. Any exception, including one raised on the transfer thread and rethrown by
    /// FirmwareSendingProcess, closes the dialog and shows the error message.
    /// </summary>
    public async Task SendFirmwareWithProgress()
    {
      ProgressAlert = await this.ShowProgressAsync((string)FindResource("sendingMessage"), (string)FindResource("sendingTitle"));
      ProgressAlert.SetProgress(0.0);

      try
      {
        // FirmwareSendingProcess blocks while it polls progress, so it runs on the thread pool to
        // keep the dialog responsive.
        await Task.Run(() => FirmwareSendingProcess());

        if (ProgressAlert.IsOpen)
        {
          await ProgressAlert.CloseAsync();
        }
        await this.ShowMessageAsync((string)FindResource("sendingFinished"), (string)FindResource("sendingSuccess"));
      }
      catch
      {
        if (ProgressAlert.IsOpen)
        {
          await ProgressAlert.CloseAsync();
        }
        await this.ShowMessageAsync((string)FindResource("sendingError"), (string)FindResource("sendingErrorMessage"));
      }
    }

    /// <summary>
    /// Opens a tunnel for the PRO USB ST adapter when none is open and pauses the refresh timer. It
    /// then runs the transfer on its own thread and polls its progress every 500 ms until that
    /// thread ends. Afterwards it restarts the timer and rethrows any transfer error to the caller.
    /// </summary>
    private void FirmwareSendingProcess()
    {
      double x;

      // Open tunnel based on HW
      if (_lastProUsbSTStatus)
      {
        if (hwSender.tunnelOpened == false)
        {
          // The tunnel is opened only once; a tunnel that is already open is reused.
          communicator.OpenTunnel(ref hwSender);
        }
      }

      // When communication is in progress, the refreshing of connetected devices must be stopped. After sending firmware will start again.
      tmrRefreshConnectedDevice.Stop();

      Exception sendingError = null;
      // An exception left unhandled on a plain thread would end the process, so it is caught here
      // and carried out through sendingError.
      System.Threading.Thread thrd = new System.Threading.Thread(() =>
      {
        try
        {
          FirmwareSendingThread();
        }
        catch (Exception ex)
        {
          sendingError = ex;
        }
      });
      thrd.Start();

      while (thrd.IsAlive == true)
      {
        // Progress is the share of sent blocks, e.g. 30 of 120 blocks gives 0.25.
        x = Convert.ToDouble(firmwareUpdater.numberOfSendedBlocks) / Convert.ToDouble(firmwareUpdater.numberOfBlocksInFile);
        ProgressAlert.SetProgress(x);
        System.Threading.Thread.Sleep(500);
      }

      // The timer is restarted before the error is rethrown, so refreshing resumes even after a
      // failed transfer.
      tmrRefreshConnectedDevice.Start();
      if (sendingError != null)
      {
        throw sendingError;
      }
    }

    /// <summary>
    /// Sends the loaded firmware over the shared communicator and hwSender. For the PRO USB ST
    /// adapter it also resets the adapter flag and may close the tunnel.
    /// </summary>
    private void FirmwareSendingThread()
    {
      firmwareUpdater.LoadFirmwareToDevice(communicator, ref hwSender);
      // Firmware was sent, close tunnel
      if (_lastProUsbSTStatus)
      {
        // With the adapter still attached, resetting the flag makes the next usbCheckingTimer tick
        // see a change. That tick runs the PRO USB ST branch again, which re-reads the adapter's
        // firmware version.
        _lastProUsbSTStatus = false;
        // Close tunnel, when for all devices was firmware sended
        if (hwSender.tunnelOpened == false)
        {
          // The tunnel is closed only when hwSender reports it as no longer open.
          communicator.CloseTunnel(ref hwSender);
        }
      }
    }

    /// <summary>
    /// Lets the user pick a firmware file; the send button is enabled only when OpenFile accepts
    /// the file. A cancelled dialog or a rejected file resets both labels to "n/a" and disables
    /// sending.
    /// </summary>
    public void LoadUpdateFromFile()
    {
      // Open file dialog
      var openFileDialog1 = new Microsoft.Win32.OpenFileDialog();

      openFileDialog1.DefaultExt = ".bin";
      openFileDialog1.Filter = (string)FindResource("filetypeBinFilter");

      bool? result = openFileDialog1.ShowDialog();
      if (result == true)
      {
        // Filepath for opening
        string myFilePath;

        myFilePath = openFileDialog1.FileName;

        if (firmwareUpdater.OpenFile(myFilePath))
        {
          // The device name shown comes from the type the loaded file declares it supports.
          software.lblSoftwareDeviceFromFile.Content = (PROv3Libraries.ProV3DeviceClass.GetDevName(firmwareUpdater.supportedDevType));
          software.lblSoftwareVersionFromFile.Content = firmwareUpdater.versionText;
          software.btnSendFirmware.IsEnabled = true;
        }
        else
        {
          software.lblSoftwareDeviceFromFile.Content = "n/a";
          software.lblSoftwareVersionFromFile.Content = "n/a";
          software.btnSendFirmware.IsEnabled = false;
        }
      }
      else { 
        software.lblSoftwareDeviceFromFile.Content = "n/a";
        software.lblSoftwareVersionFromFile.Content = "n/a";
        software.btnSendFirmware.IsEnabled = false;
      }
      
    }

    // -- End of CLASS PROJECT_ programmer --<

    #region -- Timers  Tick events --

    private void usbCheckingTimer_Tick(object sender, EventArgs e)
    {
      // When PRO 3 USB was changed
      if (hwChecker.GetProUsbStatus != _lastProUsbStatus)
      {
        // Each adapter is checked on its own, and the transceiver is switched on any change,
        // including a disconnect. When several adapters change in one tick, the last matching
        // branch sets hwSender.Transciver; the order is PRO USB, CDN USB, Direct USB, PRO USB ST.
        _lastProUsbStatus = hwChecker.GetProUsbStatus;
        // If was changet then set tunnel to PROUSB
        hwSender.Transciver = HardwareCommunicator.HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsb;
        UpdateComunicationTabstrip();
      }
      // When CDN USB was changed
      if (hwChecker.GetCdnUsbStatus != _lastCdnUsbStatus)
      {
        _lastCdnUsbStatus = hwChecker.GetCdnUsbStatus;
        // If was changet then set tunnel to CDN USB
        hwSender.Transciver = HardwareCommunicator.HardwareCommunicatorClass.eSelvedexDev.eAD_CdnUsb;
        UpdateComunicationTabstrip();
      }    
      // When Direct USB was changed
      if (hwChecker.GetDirectUsbSatus != _lastDirectUsbStatus)
      {
        _lastDirectUsbStatus = hwChecker.GetDirectUsbSatus;
        // If it changed, set the tunnel to Direct USB
        hwSender.Transciver = HardwareCommunicator.HardwareCommunicatorClass.eSelvedexDev.eAD_DirectUsb;
        UpdateComunicationTabstrip();
      }
      // When PRO USB ST was changed
      if (hwChecker.GetProUsbSTStatus != _lastProUsbSTStatus)
      {
        // The PRO USB ST branch also reads the adapter's firmware version and checks whether a
        // newer one exists before updating the tabstrip and the update button.
        _lastProUsbSTStatus = hwChecker.GetProUsbSTStatus;

        // If was changet then set tunnel to PROUSB ST
        hwSender.Transciver = HardwareCommunicator.HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsbST;

        // Get Firmware version from device
        proUsbStFrimwareVersion = communicator.GetProUsbSTFirmwareVersion(ref hwSender);

        UpdateComunicationTabstrip();

        // The flag is cleared before the check, so a result from an earlier check cannot show the
        // button; DeserializeFirmwareXmlForPROUSB sets it when it finds newer firmware.
        foundNewFirmware = false;
        DeserializeFirmwareXmlForPROUSB(false);
        if (foundNewFirmware)
        {
          dashboard.btnProUsbUpdate.Visibility = Visibility.Visible;
        }
        else
        {
          dashboard.btnProUsbUpdate.Visibility = Visibility.Hidden;
        }
      }
    }

    /// <summary>
    /// On each tick, every device in each list whose connected flag is set is examined; lists of
    /// types not marked connected are skipped entirely.
    /// </summary>
    private void tmrRefreshConnectedDevice_Tick(object sender, EventArgs e)
    {
      if (isPanelConnected)
      {
        foreach (PROv3Libraries.ProV3DeviceClass prov3Device in this._panelList)
        {
          timerExamine(prov3Device);
        }
      }

      if (isMonitorConnected)
      {
        foreach (PROv3Libraries.ProV3DeviceClass prov3Device in this._monitorList)
        {
          timerExamine(prov3Device);
        }
      }

      if (isIO60Connected)
      {
        foreach (PROv3Libraries.ProV3DeviceClass prov3Device in this._io60List)
        {
          timerExamine(prov3Device);
        }
      }

      if (isVideoSWConnected)
      {
        foreach (PROv3Libraries.ProV3DeviceClass prov3Device in this._videoSw2List)
        {
          timerExamine(prov3Device);
        }
      }

      if (isUmproConnected)
      {
        foreach (PROv3Libraries.ProV3DeviceClass prov3Device in this._umproList)
        {
          timerExamine(prov3Device);
        }
      }

      if (isxpro800Connected)
      {
        foreach (PROv3Libraries.ProV3DeviceClass prov3Device in this._xpro800List)
        {
          timerExamine(prov3Device);
        }
      }

      if (isPanelZSConnected)
      {
        foreach (PROv3Libraries.ProV3DeviceClass prov3Device in this._panelZSList)
        {
          timerExamine(prov3Device);
        }
      }

      if (isModuloConnected)
      {
        foreach (PROv3Libraries.ProV3DeviceClass prov3Device in this._moduloList)
        {
          timerExamine(prov3Device);
        }
      }
    }

    #endregion

    #region -- Timers and lists clearing --

    /// <summary>
    /// Sends an examination only to unlocked devices and only while timerBlock is false. Any status
    /// other than eCommES_ok locks the device again. An exception is logged and leaves the flag
    /// unchanged, so the device is tried again on the next tick.
    /// </summary>
    private void timerExamine(PROv3Libraries.ProV3DeviceClass dev)
    {
      // Examination the PRO USB only devices
      // timer examination
      if (dev.FlagUnlock == true)
      {
        // No new examination is sent while examinations are blocked
        if (timerBlock == true)
        {
          return;
        }

        try
        {
          if (communicator.TimerExamine(ref hwSender, dev) != PROv3Libraries.CommunicationClass.eCommExaminationStatus.eCommES_ok)
          {
            // A device that no longer answers is locked again; one that answers stays unlocked.
            dev.FlagUnlock = false;    // Flag Unlock converted to active false
          }
        }
        catch (Exception ex)
        {
          SaveToLog(ex);
        }
      }
    }

    #endregion

    /// <summary>
    /// Treats a missing list and an empty list alike, returning true for both;
    /// GetDevicesForFirmwareUpdate uses it to decide whether devices were found.
    /// </summary>
    public bool noDevice()
    {
      if (_devicesForFirmwareUpdateList == null)
      {
        return true;
      }
      else if (_devicesForFirmwareUpdateList.Count == 0)
      {
        return true;
      }
      else return false;
    }

  }
}
