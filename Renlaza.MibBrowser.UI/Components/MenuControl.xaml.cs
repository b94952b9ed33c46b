/*
 * Handles the File menu: importing MIB files chosen by the user, reloading the default set, and
 * exiting. The hosting window must assign MibControl and OidDetailsControl before any item is
 * clicked, because the handlers use them without null checks.
 */
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Renlaza.MibBrowser.UI.Components;
/// <summary>
/// Interaction logic for MenuControl.xaml
/// </summary>
public partial class MenuControl : UserControl
{
    public MenuControl()
    {
        InitializeComponent();
    }

    public AnimatedProgressBar LoaderControl { get; set; }
    public MibControl MibControl { get; set; }
    public OidDetailsControl OidDetailsControl { get; set; }

    private async void OnImportMibClick(object sender, System.Windows.RoutedEventArgs e)
    {
        var openFileDialog = new OpenFileDialog
        {
            Filter = "MIB files (*.mib;*.my.*.txt)|*.mib;*.my;*.txt",
            Multiselect = true,
            InitialDirectory = AppContext.BaseDirectory
        };

        var result = openFileDialog.ShowDialog();
        // ShowDialog returns a nullable bool, and only an explicit true (the user confirmed a
        // selection) continues.
        if (result.HasValue && result.Value)
        {
            LoaderControl?.ShowLoader();
            try
            {
                // Replaces the tree with a placeholder and clears the details before loading, so
                // entries from the old tree are not shown during the import.
                MibControl.InitializeTree();
                OidDetailsControl.Reset();
                // Yields to the dispatcher for a second so the placeholder and progress bar are
                // drawn before the import runs on the UI thread.
                await Task.Delay(1000);
                await MibControl.ImportMibs(openFileDialog.FileNames);
            }
            finally
            {
                // Runs even when ImportMibs throws. The exception then leaves this async void
                // handler and reaches the application's unhandled-exception handler.
                LoaderControl?.HideLoader();
            }
        }
    }
    
    private void OnLoadDefaultMibsClick(object sender, System.Windows.RoutedEventArgs e)
    {
        MibControl.InitializeTree();
        OidDetailsControl.Reset();
        MibControl.LoadDefaultMibs();
    }
    private void OnExitClick(object sender, System.Windows.RoutedEventArgs e)
    {
        System.Windows.Application.Current.Shutdown();
    }

}
