/*
 * Wires the main window's child controls together. The query form's loading events drive the
 * bottom progress bar, and its result list becomes the grid's item source. Selecting a tree item
 * updates the detail panel and copies the chosen OID into the form. The XAML only creates the
 * controls, so their cross-references are assigned here after InitializeComponent.
 */
using Renlaza.MibBrowser.UI.Components;
using System.Windows;
using System.Windows.Controls;

namespace Renlaza.MibBrowser.UI;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow ()
    {
        InitializeComponent();
        InitializeEventHandlers();
        InitializeControl();

    }

    private void InitializeEventHandlers ()
    {
        SnmpFormInstance.LoadingStarted += OnProgressBarLoadingStarted;
        SnmpFormInstance.LoadingStopped += OnProgressBarLoadingStopped;
        SnmpFormInstance.SnmpDataResponse += OnSnmpDataResponse;
    }

    private void InitializeControl ()
    {
        MenuControlInstance.LoaderControl = this.AnimatedLoader;

        // Fills the tree with the default MIB set when the window is created, before the menu
        // receives its references.
        MibControlInstance.LoadDefaultMibs();

        MenuControlInstance.MibControl = MibControlInstance;

        // The detail panel and the menu both receive references here because the menu resets the
        // panel whenever MIBs are reloaded.
        OidDetailsInstance.SnmpFormControl = SnmpFormInstance;

        MenuControlInstance.OidDetailsControl = OidDetailsInstance;

    }

    private void OnSnmpDataResponse (object? sender, List<Renlaza.MibBrowser.SnmpDiscovery.SnmpItem> e)
    {
        // Replacing ItemsSource with the new list makes the grid regenerate its columns from the
        // SnmpItem properties.
        SnmpDataGrid.ItemsSource = e;
    }

    private void OnMibTreeViewSelectedItemChanged ( object sender, RoutedPropertyChangedEventArgs<object> e )
    {
        if (e.NewValue is TreeViewItem selectedItem)
        {
            // UpdateDetailPanel returns an empty string for module roots and non-leaf nodes, so in
            // those cases the form receives an empty OID.
            var oid = OidDetailsInstance.UpdateDetailPanel(selectedItem);
            SnmpFormInstance.SetOidTextBoxValue(oid);
        }

    }
    private void OnProgressBarLoadingStarted ( object? sender, EventArgs e )
    {
        AnimatedLoader.ShowLoader();
    }

    private void OnProgressBarLoadingStopped ( object? sender, EventArgs e )
    {
        AnimatedLoader.HideLoader();
    }

}
