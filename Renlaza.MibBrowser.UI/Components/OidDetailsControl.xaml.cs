/*
 * Shows the name, syntax, OID and description of the selected tree node and returns its OID for
 * the query form. Only items tagged with a MibNode whose Usage is neither other nor module update
 * the fields. For any other item the previous details stay visible and an empty string is
 * returned.
 */
using Dart.Snmp;
using Renlaza.MibBrowser.SnmpDiscovery;
using System.Windows;
using System.Windows.Controls;

namespace Renlaza.MibBrowser.UI.Components;
/// <summary>
/// Interaction logic for OidDetailsControl.xaml
/// </summary>
public partial class OidDetailsControl : UserControl
{

    public OidDetailsControl()
	{
		InitializeComponent();
	}
    public SnmpFormControl SnmpFormControl { get; set; }

    /// <returns>node oid value, <see cref="string.Empty"/> if not expected node type</returns>
    public string UpdateDetailPanel(TreeViewItem selectedItem)
    {
        string selectedOid = string.Empty;

        // Module root items carry a string header and no Tag, so they fail this test.
        if (selectedItem.Tag != null && selectedItem.Tag is MibNode node)
        {
            if (IsLeafNode(node))
            {
                NameLabel.Content = node.Name;
                TypeLabel.Content = node.Syntax;
                OidLabel.Text = node.Oid;
                DescriptionLabel.Text = node.Description;

                selectedOid = node.Oid;
            }
        }
        return selectedOid; 
    }

    private bool IsLeafNode(MibNode node)
    {
        // Nodes whose Usage is other or module are treated as non-leaf, so their details are not
        // shown.
        return node.Usage is not (Usage.other or Usage.module);
    }

    /// <summary>
    /// The menu calls this before reloading MIBs, so details of a node from the old tree are not
    /// left on screen.
    /// </summary>
    public void Reset()
    {
        NameLabel.Content = string.Empty;
        TypeLabel.Content = string.Empty;
        OidLabel.Text = string.Empty;
        DescriptionLabel.Text = string.Empty;
    }
}
