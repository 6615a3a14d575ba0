using System;
using System.Timers;
using System.IO.Ports;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using HardwareCommunicator;
using PROv3Libraries;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;

using System.IO.Compression;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for PanelKeyboard.xaml
    /// </summary>
    public partial class PanelKeyboard : System.Windows.Controls.UserControl
    {
        public PanelKeyboard()
        {
            InitializeComponent();
        }

        public void SetPanelImages(ProV3DeviceClass.eDevType devType)
        {
            switch (devType)
            {
                case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            firstPanelImage.Source = new BitmapImage(new Uri("Resources/como-pro_0.png", UriKind.Relative));
                            secondPanelImage.Source = new BitmapImage(new Uri("Resources/como-pro_1.png", UriKind.Relative));
                        })); 
                    }
                    break;
                case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                            {
                            firstPanelImage.Source = new BitmapImage(new Uri("Resources/como-pro-code_0.png", UriKind.Relative));
                            secondPanelImage.Source = new BitmapImage(new Uri("Resources/como-pro-code_1.png", UriKind.Relative));
                        }));
                    }
                    break;
                default:
                    break;
            }
        }

    }
}
