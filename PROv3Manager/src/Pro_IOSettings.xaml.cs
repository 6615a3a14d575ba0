/*
 * A WPF user control edits the output mode, output stability, configuration source and password of
 * one I/O module, and keeps the current choices in private flags that it forwards to MainWindow.
 * setData loads a ProV3IoMiniClass into the radio buttons and toggle switch, and setInterface then
 * enables or locks the editing controls and reports every flag to the window. The radio button and
 * toggle handlers update the flags and forward the affected ones. The grid selection handler
 * records devices that fail Compare against the matching entry in main.readedIo60List, bolds their
 * rows, and enables the module buttons based on selection count and the unlock flag.
 */
using MahApps.Metro.Controls;
using PROv3Libraries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static PROv3Libraries.ProV3IoMiniClass;

namespace PROv3Manager
{
  public partial class Pro_IOSettings : UserControl
  {
    /// <summary>
    /// Set by seteLock and setRbOutputContent; setModeOutputMode branches on it, so it must already
    /// hold the device's value when a mode is applied.
    /// </summary>
    public bool eLock = false;
    /// <summary>
    /// True when the configuration comes from the dipswitch; setInterface then disables the address
    /// and output controls.
    /// </summary>
    private bool dipswitch = false;
    private bool bistable = false;
    private bool first = true;
    public bool modeIO = false;
    public bool selectedMore = false;
    /// <summary>
    /// Last value of selectedMore, so the program label changes only when the selection switches
    /// between one device and several.
    /// </summary>
    private bool oldSelectedMore = false;

    /// <summary>
    /// Devices found changed during grid selection, added at most once per MAC; BoldDevicesFont
    /// reads it to pick the rows to bold.
    /// </summary>
    private List<ProV3IoMiniClass> editedDevices = new List<ProV3IoMiniClass>();

    public Pro_IOSettings()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Values other than Bistable and Monostable leave the radio buttons and the bistable flag
    /// unchanged.
    /// </summary>
    public void setModeOutputStable(ModeOutputStable type)
    {
      if (type == ModeOutputStable.Bistable)
      {
        rbOutputBistable.IsChecked = true;
        bistable = true;
      }
      else if (type == ModeOutputStable.Monostable)
      {
        rbOutputMonostable.IsChecked = true;
        bistable = false;
      }
    }

    public void setModeOutputMode(ModeOutputMode type)
    {
      // With eLock set, every mode except OutputOnly selects the Elock button.
      if (eLock == true)
      {
        if (type == ModeOutputMode.OutputOnly)
        {
          rbOutputModeCDNUElock.IsChecked = true;
          modeIO = false;
        }
        else
        {
          rbOutputModeElock.IsChecked = true;
          modeIO = true;
        }
      }
      else
      {
        // Without eLock, values other than InputOutput and OutputOnly leave the buttons and modeIO unchanged.
        if (type == ModeOutputMode.InputOutput)
        {
          rbOutputModeIO.IsChecked = true;
          modeIO = true;
        }
        else if (type == ModeOutputMode.OutputOnly)
        {
          rbOutputModeCDNU.IsChecked = true;
          modeIO = false;
        }
      }
    }

    public void seteLock(ModeOutputWithElock type)
    {
      if (type == ModeOutputWithElock.Enabled)
      {
        eLock = true;
      }
      else if (type == ModeOutputWithElock.Disabled)
      {
        eLock = false;
      }
    }

    /// <summary>
    /// The toggle is inverted: off means Dipswitch and on means Memory, matching
    /// TsConfigDipswitch_Checked.
    /// </summary>
    public void setModeConfigFromDpsw(ModeConfigFromDpsw config)
    {
      if (config == ModeConfigFromDpsw.Dipswitch)
      {
        tsConfigDipswitch.IsOn = false;
        dipswitch = true;
      }
      else if (config == ModeConfigFromDpsw.Memory)
      {
        tsConfigDipswitch.IsOn = true;
        dipswitch = false;
      }
    }

    /// <summary>
    /// seteLock runs before setModeOutputMode because the mode mapping depends on eLock; with the
    /// order swapped, the previous device's eLock would pick the radio button.
    /// </summary>
    public void setData(ProV3IoMiniClass ioMiniToEdit)
    {
      Dispatcher.Invoke(() =>
      {
        setModeOutputStable(ioMiniToEdit.ModeOutputStable1);
        seteLock(ioMiniToEdit.ModeOutputWithElock1);
        setModeOutputMode(ioMiniToEdit.ModeOutputMode1);
        setModeConfigFromDpsw(ioMiniToEdit.ModeConfigFromDpsw1);
      });
      // D4 pads to four digits, so a password of 42 shows as "0042".
      txtNewAdministratorPassword.Text = ioMiniToEdit.Password.ToString("D4");
      setInterface();
      first = false;
    }

    /// <summary>
    /// The IsEnabled states follow only dipswitch, and the full flag set is sent so the window can
    /// show the matching dipswitch layout.
    /// </summary>
    private void setInterface()
    {
      if (dipswitch)
      {
        updAddressGlobal.IsEnabled = false;
        rbOutputModeIO.IsEnabled = false;
        rbOutputModeElock.IsEnabled = false;
        rbOutputModeCDNU.IsEnabled = false;
        rbOutputModeCDNUElock.IsEnabled = false;
        rbOutputMonostable.IsEnabled = false;
        rbOutputBistable.IsEnabled = false;
      }
      else
      {
        updAddressGlobal.IsEnabled = true;
        rbOutputModeIO.IsEnabled = true;
        rbOutputModeElock.IsEnabled = true;
        rbOutputModeCDNU.IsEnabled = true;
        rbOutputModeCDNUElock.IsEnabled = true;
        rbOutputMonostable.IsEnabled = true;
        rbOutputBistable.IsEnabled = true;
      }
      // The cast needs the control to be hosted in a MainWindow; in another window it throws an
      // InvalidCastException.
      MainWindow main = (MainWindow)Window.GetWindow(this);
      main.setDpswProIO60(dipswitch, eLock, modeIO, bistable);
    }

    /// <summary>
    /// The mode is chosen from the sender's name, so this handler can serve any of the four mode
    /// buttons; setRbOutputContent updates modeIO and eLock before they are forwarded.
    /// </summary>
    private void rbOutputModeIO_Checked(object sender, RoutedEventArgs e)
    {
      RadioButton rb = (RadioButton)sender;
      MainWindow main = (MainWindow)Window.GetWindow(this);
      setRbOutputContent(rb.Name);
      main.setModeOutputProIO60(eLock, modeIO);
    }

    /// <summary>
    /// Rebuilds the stability buttons' labels and tooltips for the chosen output mode and sets
    /// modeIO and eLock. The IO and Elock modes share the F2Elock texts. An unknown name clears the
    /// tooltips and leaves the flags unchanged.
    /// </summary>
    public void setRbOutputContent(string name)
    {
      // Both tooltips must be StackPanels, or these casts throw; their children are cleared so
      // each call shows one tooltip line.
      var rbOutputMonostableSP = ((StackPanel)rbOutputMonostable.ToolTip).Children;
      var rbOutputBistableSP = ((StackPanel)rbOutputBistable.ToolTip).Children;
      rbOutputMonostableSP.Clear();
      rbOutputBistableSP.Clear();

      // Resource texts come from the application's main window, not from the window that hosts
      // this control.
      MainWindow main = (MainWindow)Application.Current.MainWindow;
      if (name == "rbOutputModeIO")
      {
        modeIO = true;
        eLock = false;
        rbOutputBistable.Content = (string)main.Resources["rbOutputBistable_F2Elock"];
        rbOutputMonostable.Content = (string)main.Resources["rbOutputMonostable_F2Elock"];

        TextBlock tbBistable = new TextBlock();
        tbBistable.Text = (string)main.Resources["rbOutputBistable_tooltip_F2Elock"];
        rbOutputBistableSP.Add(tbBistable);

        TextBlock tbMonostable = new TextBlock();
        tbMonostable.Text = (string)main.Resources["rbOutputMonostable_tooltip_F2Elock"];
        rbOutputMonostableSP.Add(tbMonostable);
      }
      else if (name == "rbOutputModeCDNU")
      {
        modeIO = false;
        eLock = false;
        rbOutputBistable.Content = (string)main.Resources["rbOutputBistable_CDNU"];
        rbOutputMonostable.Content = (string)main.Resources["rbOutputMonostable_CDNU"];

        TextBlock tbBistable = new TextBlock();
        tbBistable.Text = (string)main.Resources["rbOutputBistable_tooltip_CDNU"];
        rbOutputBistableSP.Add(tbBistable);

        TextBlock tbMonostable = new TextBlock();
        tbMonostable.Text = (string)main.Resources["rbOutputMonostable_tooltip_CDNU"];
        rbOutputMonostableSP.Add(tbMonostable);
      }
      else if (name == "rbOutputModeElock")
      {
        modeIO = true;
        eLock = true;
        rbOutputBistable.Content = (string)main.Resources["rbOutputBistable_F2Elock"];
        rbOutputMonostable.Content = (string)main.Resources["rbOutputMonostable_F2Elock"];

        TextBlock tbBistable = new TextBlock();
        tbBistable.Text = (string)main.Resources["rbOutputBistable_tooltip_F2Elock"];
        rbOutputBistableSP.Add(tbBistable);

        TextBlock tbMonostable = new TextBlock();
        tbMonostable.Text = (string)main.Resources["rbOutputMonostable_tooltip_F2Elock"];
        rbOutputMonostableSP.Add(tbMonostable);
      }
      else if (name == "rbOutputModeCDNUElock")
      {
        modeIO = false;
        eLock = true;
        rbOutputBistable.Content = (string)main.Resources["rbOutputBistable_CDNUElock"];
        rbOutputMonostable.Content = (string)main.Resources["rbOutputMonostable_CDNUElock"];

        TextBlock tbBistable = new TextBlock();
        tbBistable.Text = (string)main.Resources["rbOutputBistable_tooltip_CDNUElock"];
        rbOutputBistableSP.Add(tbBistable);

        TextBlock tbMonostable = new TextBlock();
        tbMonostable.Text = (string)main.Resources["rbOutputMonostable_tooltip_CDNUElock"];
        rbOutputMonostableSP.Add(tbMonostable);
      }
    }

    /// <summary>
    /// The flag is picked by the sender's name, so the Bistable and Monostable buttons can share
    /// this handler.
    /// </summary>
    private void rbOutputBistable_Checked(object sender, RoutedEventArgs e)
    {
      RadioButton rb = (RadioButton)sender;
      if (rb.Name == "rbOutputBistable")
      {
        bistable = true;
      }
      else if (rb.Name == "rbOutputMonostable")
      {
        bistable = false;
      }

      MainWindow main = (MainWindow)Window.GetWindow(this);
      main.setModeOutputStableProIO60(bistable);
    }

    /// <summary>
    /// Mirrors setModeConfigFromDpsw: switch on means Memory, so dipswitch becomes false.
    /// setInterface then updates the controls and MainWindow.
    /// </summary>
    private void TsConfigDipswitch_Checked(object sender, RoutedEventArgs e)
    {
      if (tsConfigDipswitch.IsOn)
      {
        dipswitch = false;
      }
      else
      {
        dipswitch = true;
      }
      setInterface();
    }

    private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
    {
      // Input is rejected when it contains any non-digit, so "7" passes and "7a" is marked
      // handled.
      Regex regex = new Regex("[^0-9]+");
      e.Handled = regex.IsMatch(e.Text);
    }

    private void dgdProIOs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Any exception ends the handler silently, so the steps after the failing one are skipped.
      try
      {
        MainWindow main = (MainWindow)Window.GetWindow(this);
        DataGrid dgAMs = sender as DataGrid;

        // Each item is cast to both ProV3DeviceClass and ProV3IoMiniClass. The loop stops at the
        // first item with no MAC match in readedIo60List, so later items are not checked.
        foreach (var test in dgAMs.Items)
        {
          ProV3DeviceClass temp = (ProV3DeviceClass)test;
          ProV3IoMiniClass tempIo = main.readedIo60List.Find(x => x.MAC == temp.MAC);
          if (temp == null || tempIo == null) { break; }
          if (!((ProV3IoMiniClass)test).Compare(tempIo))
          {
            // The MAC check keeps one entry per device, but rows are bolded again for each
            // differing item.
            if (editedDevices.Find(x => x.MAC == tempIo.MAC) == null)
            {
              editedDevices.Add(tempIo);
            }
            BoldDevicesFont();
          }
        }

        // A first pass enables the four module buttons for any selection. The single-selection
        // branch below can override this based on FlagUnlock.
        if (dgAMs.SelectedItems.Count < 1)
        {
          main.modules.btnReadDevice.IsEnabled = false;
          main.modules.btnProgramDevice.IsEnabled = false;
          main.modules.btnLoadDevices.IsEnabled = false;
          main.modules.btnSaveDevices.IsEnabled = false;
        }
        else
        {
          main.modules.btnReadDevice.IsEnabled = true;
          main.modules.btnProgramDevice.IsEnabled = true;
          main.modules.btnLoadDevices.IsEnabled = true;
          main.modules.btnSaveDevices.IsEnabled = true;
        }
        if (dgAMs.SelectedItems.Count == 1)
        {
          setData((ProV3IoMiniClass)dgAMs.SelectedItem);
        }
        if (dgAMs.SelectedItems.Count > 1)
        {
          selectedMore = true;
        }
        else
        {
          selectedMore = false;
        }
        // The label is only changed on a transition. For example, going from two selected devices
        // to three keeps "lblProgramDevices" without calling the window again.
        if (selectedMore && selectedMore != oldSelectedMore)
        {
          main.changeModuleProgramLabel("lblProgramDevices");
          oldSelectedMore = selectedMore;
        }
        else if (!selectedMore && selectedMore != oldSelectedMore)
        {
          main.changeModuleProgramLabel("lblProgramDevice");
          oldSelectedMore = selectedMore;
        }
        if (dgAMs.SelectedItems.Count == 1)
        {
          // A locked device disables all four buttons, even though they were enabled above.
          if (((ProV3IoMiniClass)dgAMs.SelectedItem).FlagUnlock)
          {
            main.modules.btnReadDevice.IsEnabled = true;
            main.modules.btnSaveDevices.IsEnabled = true;
            main.modules.btnLoadDevices.IsEnabled = true;
            main.modules.btnProgramDevice.IsEnabled = true;
          }
          else
          {
            main.modules.btnReadDevice.IsEnabled = false;
            main.modules.btnSaveDevices.IsEnabled = false;
            main.modules.btnLoadDevices.IsEnabled = false;
            main.modules.btnProgramDevice.IsEnabled = false;
          }
          main.changeReadModuleLabel("lblReadDevice");
        }
        else if (dgAMs.SelectedItems.Count != 1)
        {
          if (dgAMs.SelectedItems.Count == 0)
          {
            main.modules.btnReadDevice.IsEnabled = false;
          }
          else
          {
            main.changeReadModuleLabel("lblReadDevices");
            main.modules.btnReadDevice.IsEnabled = true;
          }
        }
        main.savedIO60Settings((ProV3IoMiniClass)dgdProIOs.SelectedItem);
      }
      catch (Exception) { }
    }
    /// <summary>
    /// For each row whose MAC is in editedDevices, it forces layout and scrolls the row into view.
    /// ContainerFromIndex only returns a realized row, and the returned row is then set to bold.
    /// Failures, such as a null container, are ignored.
    /// </summary>
    public void BoldDevicesFont()
    {
      try
      {
        var main = this.dgdProIOs;
        foreach (var item in main.Items)
        {
          ProV3DeviceClass temp = (ProV3DeviceClass)item;
          if (editedDevices.Find(o => o.MAC == temp.MAC) != null)
          {
            int index = main.Items.IndexOf(item);
            main.UpdateLayout();
            main.ScrollIntoView(main.Items[index]);
            ((DataGridRow)main.ItemContainerGenerator.ContainerFromIndex(index)).FontWeight = FontWeights.Bold;
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Hides the device select button and switches the main window to the device selection page, as
    /// the text click does.
    /// </summary>
    private void btnGoToDevices_Click(object sender, RoutedEventArgs e)
    {
      MainWindow main = (MainWindow)Application.Current.MainWindow;
      main.btnDeviceSelect.Visibility = Visibility.Hidden;
      main.ChangePage("selectDevice");
    }
    private void txtFindDevices_MouseDown(object sender, MouseButtonEventArgs e)
    {
      MainWindow main = (MainWindow)Application.Current.MainWindow;
      main.btnDeviceSelect.Visibility = Visibility.Hidden;
      main.ChangePage("selectDevice");
    }

    /// <summary>
    /// Adds a default TextDecoration on hover; MouseLeave removes the first decoration again.
    /// </summary>
    private void txtFindDevices_MouseEnter(object sender, MouseEventArgs e)
    {
      TextDecoration underline = new TextDecoration();

      ((TextBlock)sender).TextDecorations.Add(underline);
    }

    /// <summary>
    /// Removing index 0 assumes MouseEnter added a decoration; with an empty collection this
    /// throws.
    /// </summary>
    private void txtFindDevices_MouseLeave(object sender, MouseEventArgs e)
    {
      ((TextBlock)sender).TextDecorations.RemoveAt(0);
    }
  }
}
