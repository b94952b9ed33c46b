/*
 * Fills a tree view from the MIB manager. After the manager loads files or its defaults, each
 * module becomes a root item, and the module's nodes are nested below it by OID prefix. Tree
 * selection changes are forwarded through the control's own SelectedItemChanged event, so the
 * hosting window can react to them.
 */
using Renlaza.MibBrowser.MibParse;
using Dart.Snmp;
using System.Windows;
using System.Windows.Controls;


namespace Renlaza.MibBrowser.UI.Components;
/// <summary>
/// Interaction logic for MibControl.xaml
/// </summary>
public partial class MibControl : UserControl
{
    private IMibManager MibManager;

    public event RoutedPropertyChangedEventHandler<object>? SelectedItemChanged;

    public MibControl()
    {
        InitializeComponent();

        // Resolved through the static locator because XAML creates this control with its
        // parameterless constructor.
        MibManager = ServiceLocator.GetService<IMibManager>() 
        ?? throw new Exception("dependency could not be resolved");
    }


    private void OnMibTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        SelectedItemChanged?.Invoke(this, e);
    }

    public async Task ImportMibs(string[] fileNames) 
    {
        try
        {
            // Any failure from loading onward is caught below, so this method either fills the
            // tree completely or leaves it empty.
            this.MibManager.LoadMibFiles(fileNames);

            var modules = this.MibManager.GetAllModules();
            MibTreeView.Items.Clear();

            foreach (var module in modules)
            {
                var mibNodes = this.MibManager.GetMibNodes(module);
                var root = new TreeViewItem { Header = module };

                PopulateTreeView(root, mibNodes);
                MibTreeView.Items.Add(root);
            }
        }
        catch (Exception e)
        {
            MibTreeView.Items.Clear();
            // Only the message of the original exception is carried into the ParseException.
            throw new ParseException(e.Message);
        }
        
        await Task.CompletedTask;
    }

    public void LoadDefaultMibs()
    {
        // Rebuilds the tree the same way ImportMibs does, but after Initialize and without a
        // catch, so failures propagate to the caller and a partly filled tree can remain.
        MibManager.Initialize();

        var modules = MibManager.GetAllModules();
        MibTreeView.Items.Clear();

        foreach (var module in modules)
        {
            var mibNodes = MibManager.GetMibNodes(module);
            var root = new TreeViewItem { Header = module };

            PopulateTreeView(root, mibNodes);
            MibTreeView.Items.Add(root);
        }
    }

    /// <summary>
    /// Shows a single placeholder item. ImportMibs and LoadDefaultMibs clear it before they rebuild
    /// the tree.
    /// </summary>
    public void InitializeTree()
    {
        MibTreeView.Items.Clear();
        var root = new TreeViewItem { Header = "Loading..." };
        MibTreeView.Items.Add(root);
    }

    private void PopulateTreeView ( TreeViewItem parentItem, List<MibNode> nodes )
    {
        var items = new Dictionary<string, TreeViewItem>();

        foreach (var node in nodes)
        {
            // A repeated OID keeps the item created for its first node, including that node's
            // header and Tag.
            if (!items.ContainsKey(node.Oid))
            {
                // The header is the last OID arc followed by the name, so node 1.3.6.1.2 named
                // mgmt shows as "2 mgmt ".
                var item = new TreeViewItem
                {
                    Header = $"{node.Oid.Split ('.').Last ( )} {node.Name} ",
                    Tag = node,
                    IsExpanded = true
                };
                items[node.Oid] = item;
            }
            else
            {
                continue;
            }

            var parts = node.Oid.Split ('.');

            if (parts.Length > 1)
            {
                // The parent OID drops the last arc, so 1.3.6.1.2 gives 1.3.6.1.
                var parentOid = string.Join (".", parts.Take (parts.Length - 1));

                if (items.ContainsKey (parentOid))
                {
                    items[parentOid].Items.Add (items[node.Oid]);
                }
                else
                {
                    parentItem.Items.Add (items[node.Oid]);
                }
            }
            else
            {
                parentItem.Items.Add (items[node.Oid]);
            }
        }
    }
}
