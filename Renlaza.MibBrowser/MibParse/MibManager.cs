/*
 * Loads MIB files into one shared node tree. When node generation fails, it reads the error
 * message to find the missing modules, locates matching files in the library folder and hands them
 * on to load. Every loaded file is first copied into that folder so later loads can resolve
 * imports from it. Import clauses scanned from each file are kept in Modules to map a bare symbol
 * in an error back to the module it comes from.
 */
using System.Text;
using System.Text.RegularExpressions;
using Renlaza.MibBrowser.Common;
using Dart.Snmp;

namespace Renlaza.MibBrowser.MibParse;

//We will manage the MIBs here, through methods.
public partial class MibManager : IMibManager
{
    //We enter all the dependencies that are linked in the MIB
    private List<Module> Modules;

    // tree containing the MIB elements
    protected MibNodes MibTree;

    // we will save the MIBs files that loaded in our library
    protected List<string> LoadedModules;

    /// <summary>
    /// Library folder under the application directory; SearchMibFiles builds the same path on its
    /// own.
    /// </summary>
    private readonly string BasePath;

    public MibManager()
    {
        Modules = new List<Module>();
        MibTree = new MibNodes();
        LoadedModules = new List<string>();
        BasePath = Path.Combine(AppContext.BaseDirectory, "Mibs");
    }

    /// <summary>
    /// Parsing the MIB Files and generating all the nodes in the tree
    /// </summary>
    /// <param name="fileNames"></param>
    public void LoadMibFiles(string[] fileNames)
    {
        // Each load discards the previous tree, so only these files and their resolved imports
        // remain afterwards.
        Initialize();
        // The folder must exist before SaveMib copies into it.
        ValidatePath();
        foreach (var fileName in fileNames)
        {
            SaveMib(fileName);
            // Nodes are generated once, after all given files are parsed.
            ProcessMIB(fileName);
        }

        GenerateNodes();
    }

    //We save the mibs to our libraries, with this we could ensure the files will be parsed correctly
    public void SaveMib(string fileName)
    {
        var destinationPath = Path.Combine(BasePath, Path.GetFileName(fileName));
        // A stored file with the same name is kept, not overwritten, so a changed file under an
        // existing name is not refreshed.
        if (!File.Exists(destinationPath))
        {
            File.Copy(fileName, destinationPath);
        }
    }

    private void ValidatePath()
    {
        if (!Directory.Exists(BasePath))
        {
            Directory.CreateDirectory(BasePath);
        }
    }

    /// <summary>
    /// Get the MibNodes by module.
    /// <p>In first time you need to upload a MIB file that have all the imports on this module</p>
    /// </summary>
    /// <param name="module"></param>
    /// <returns></returns>
    public List<MibNode> GetMibNodes(string module)
    {
        // Matches the module name exactly; an unknown module yields an empty list.
        var moduleNodes = MibTree.Where(x => x.Module == module);
        return moduleNodes.ToList();
    }

    /// <summary>
    /// Get List of Loaded Modules by MibTree.
    /// </summary>
    /// <returns>List of Modules</returns>
    public List<string> GetAllModules()
    {
        var modules = MibTree.Select(x => x.Module).Distinct();
        return modules.ToList();
    }

    /// <summary>
    /// Process a MIB file, first do a initial parse then compute dependencies and add them to the list Modules
    /// </summary>
    /// <param name="fileName"></param>
    private void ProcessMIB(string fileName)
    {
        using (Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            // GetDependencies must run last because its reader closes the stream when disposed.
            Parse(stream);
            GetDependencies(fileName, stream);
        }
    }

    /// <summary>
    /// Parse the MIB file.
    /// </summary>
    /// <param name="stream"></param>
    private void Parse(Stream stream)
    {
        try
        {
            MibTree.Parse(stream);
        }
        catch (Exception ex)
        {
            // Parser errors surface as ArgumentException with the original as inner exception.
            throw new ArgumentException("Error reading Mib", ex);
        }
    }

    private List<string> ValidateMessage(string message)
    {
        var dependency = message.GetModulesMib();

        // With no angle-bracketed names, fall back on one symbol and find the recorded import
        // clause that mentions it. For example, a Definition of "DisplayString, TimeTicks" from
        // SNMPv2-TC makes DisplayString resolve to SNMPv2-TC. Contains is a substring test, so a
        // short symbol can match a longer one.
        if (!dependency.Any())
        {
            var definition = message.GetSyntaxMib();
            if (!string.IsNullOrEmpty(definition))
            {
                var item = Modules.Find(u => u.Definition.Contains(definition) || u.Dependency.Contains(definition) || u.Name.Contains(definition));
                if (item != null)
                {
                    dependency.Add(item.Dependency);
                }
            }
        }

        return dependency;
    }

    private void GetDependencies(string fileName, Stream stream)
    {
        // Parse has already read the stream, so it is rewound to scan the raw text.
        stream.Position = 0;
        string segment;
        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
        {
            segment = reader.ReadToEnd();
        }

        // In "DisplayString, TimeTicks FROM SNMPv2-TC", before is "DisplayString, TimeTicks" and
        // after is "SNMPv2-TC". Because before also spans whitespace and newlines, it can take in
        // words from preceding lines.
        var pattern = @"(?<before>[\w\s,]+)\s+FROM\s+(?<after>[\w-]+)";
        var regex = new Regex(pattern);
        var matches = regex.Matches(segment);
        Modules.AddRange(from Match match in matches
                         where !Modules.Exists(u => u.Definition == match.Groups[1].Value.Trim())
                         select new Module()
                                {
                                    // Name records the file the clause came from, not the imported
                                    // module.
                                    Name = Path.GetFileNameWithoutExtension(fileName),
                                    Definition = match.Groups["before"].Value.Trim(),
                                    Dependency = match.Groups["after"].Value.Trim(),
                                });
    }

    /// <summary>
    /// Generate the Nodes, if The Generation is unsuccessful, we will upload all the dependencies that will be required .
    /// </summary>
    private void GenerateNodes()
    {
        try
        {
            MibTree.GenerateNodes();
        }
        catch (Exception exception)
        {
            // The failure is not rethrown here; LoadDependencies either hands found files to
            // LoadModules or throws ParseException.
            LoadDependencies(exception.Message);
        }
    }

    /// <summary>
    /// Get the dependencies from the exception message, then get the MIB File related, and try to generate the tree again
    /// </summary>
    /// <param name="message"></param>
    /// <exception cref="ParseException"></exception>
    private void LoadDependencies(string message)
    {
        var dependencies = ValidateMessage(message);
        if (dependencies.Count > 0)
        {
            // Matching library files are passed to LoadModules together with the original message.
            var files = SearchMibFiles(dependencies);
            LoadModules(files, message);
        }
        else
        {
            // Clears all state first so a failed load leaves no partial tree behind.
            Initialize();
            throw new ParseException(message ?? "");
        }
    }

    /// <summary>
    /// Parse the library files not loaded yet, then generate the tree again, which resolves the next
    /// level of missing imports the same way. With no new file nothing can change.
    /// </summary>
    /// <param name="files"></param>
    /// <param name="message"></param>
    /// <exception cref="ParseException"></exception>
    private void LoadModules(List<string> files, string message)
    {
        var newFiles = files.Where(file => !LoadedModules.Contains(file)).ToList();
        if (newFiles.Count == 0)
        {
            Initialize();
            throw new ParseException(message ?? "");
        }

        foreach (var file in newFiles)
        {
            LoadedModules.Add(file);
            ProcessMIB(file);
        }

        GenerateNodes();
    }

    /// <summary>
    /// From the name of a Module, you search for all the MIB files associated.
    /// </summary>
    /// <param name="dependencies"></param>
    /// <returns>List of MIB files</returns>
    private static List<string> SearchMibFiles(List<string> dependencies)
    {
        List<string> files = new List<string>();
        string basePath = Path.Combine( AppContext.BaseDirectory , "Mibs");
        foreach (var dependency in dependencies)
        {
            // Substring wildcard: SNMPv2-TC matches SNMPv2-TC.txt but also any file name
            // containing it, in any subfolder.
            var pattern = $"*{dependency}*.*";
            var dependents = Directory.GetFiles(basePath, pattern, SearchOption.AllDirectories);
            if (dependents.Length > 0)
            {
                files.AddRange(dependents);
            }
        }

        if (files.Count == 0)
        {
            // Throws only when no dependency matched any file; dependencies with no match are
            // skipped as long as another one matched.
            throw new ParseException($"Mib Files Not Found {string.Join(" , ", dependencies)}");
        }

        return files;
    }

    /// <summary>
    /// We reset all the Collections used
    /// </summary>
    public void Initialize()
    {
        Modules = new List<Module>();
        MibTree = new MibNodes();
        LoadedModules = new List<string>();
        MibTree.Reset();
    }
}
