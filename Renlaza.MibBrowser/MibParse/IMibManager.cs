/*
 * Contract for loading MIB files and reading the resulting modules and nodes.
 */
using Dart.Snmp;

namespace Renlaza.MibBrowser.MibParse;

public interface IMibManager
{
    List<string> GetAllModules();

    List<MibNode> GetMibNodes(string module);

    void LoadMibFiles(string[] fileNames);

    void Initialize();
}
