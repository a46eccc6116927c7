/*
 * Dismisses the startup customer message when its button is clicked, storing "No" under
 * CustomerMsgDisplay in the ini file and then hiding the message.
 */
using ScottPlot;
using System.Management;
using MoonSharp.Interpreter;
using System.Windows.Threading;

using System.Windows;
using Ookii.Dialogs.Wpf;
using MapControl;
using System.Windows.Controls;

namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void CMNoMoreClicked(object sender, RoutedEventArgs e)
        {
            // save in ini file
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("CustomerMsgDisplay", "No");

            // Collapsed, unlike Hidden, also gives up the space the message took in the layout.
            StartupCustomerMessage.Visibility = Visibility.Collapsed;
        }

    } // Class
} // Namespace
