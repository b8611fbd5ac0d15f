using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WindowManager.Tests
{
    /// <summary>
    /// Reads the metadata of the net48 assemblies against the .NET Framework 4.8 reference
    /// assemblies, so that the WPF types they name need not load.
    /// </summary>
    internal static class Net48Metadata
    {
        internal static string Setting(string key)
        {
            return typeof(Net48Metadata).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        }

        internal static MetadataLoadContext Open(IEnumerable<string> assemblyPaths)
        {
            string references = Setting("Net48ReferenceAssemblies");
            var paths = Directory.GetFiles(references, "*.dll")
                .Concat(Directory.GetFiles(Path.Combine(references, "Facades"), "*.dll"))
                .Concat(assemblyPaths);
            return new MetadataLoadContext(new PathAssemblyResolver(paths), "mscorlib");
        }
    }
}
