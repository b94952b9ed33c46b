/*
 * One import clause: source file name, imported symbols and their module.
 */
namespace Renlaza.MibBrowser.MibParse;

public class Module
{
    public string Name { get; set; }
    public string Definition { get; set; }
    public string Dependency { get; set; }
}
