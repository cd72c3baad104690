/*
 * Tests plug-in discovery over a folder. A fresh temporary folder receives a CodeDom-compiled
 * assembly with four types and a file that is not an assembly. PlugInHelper then scans it for
 * types assignable to IDisposable. GetAllTypes returns one creator per matching type, reports
 * progress from 0 to 100 and skips files that fail to load. GetAllMembers returns only the
 * instances it could actually create. A scanned folder also takes part in resolving later assembly
 * loads.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Galdetix.Helpers;
using Microsoft.CSharp;
using Xunit;

namespace Helpers.Tests
{
    public class PlugInHelperTests
    {
        /// <summary>
        /// A folder with a compiled plug-in assembly and a file that is no assembly at all.
        /// </summary>
        private static string CreatePlugInFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // Of the four types, Abstract cannot be instantiated, NeedsArgument has no
            // parameterless constructor, and Unrelated does not implement IDisposable.
            Compile(Path.Combine(folder, "PlugIns.dll"),
                "public class Ready : System.IDisposable { public void Dispose() { } }" +
                "public abstract class Abstract : System.IDisposable { public void Dispose() { } }" +
                "public class NeedsArgument : System.IDisposable { public NeedsArgument(int a) { } public void Dispose() { } }" +
                "public class Unrelated { }");
            File.WriteAllText(Path.Combine(folder, "Broken.dll"), "not an assembly");
            return folder;
        }

        private static void Compile(string output, string source)
        {
            var parameters = new CompilerParameters { OutputAssembly = output };
            // Compilation errors fail the test here rather than surfacing later as missing types.
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source).Errors.HasErrors);
        }

        [Fact]
        public void TypesAndMembersAreFoundInAFolderWithProgressAndFailuresSkipped()
        {
            var folder = CreatePlugInFolder();
            var second = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                var progress = new List<int>();
                var creators = PlugInHelper.GetAllTypes<IDisposable>(folder, progress.Add).ToList();
                // Abstract and NeedsArgument are listed even though they cannot be created.
                // Unrelated is not listed, and Broken.dll adds nothing.
                Assert.Equal(new[] { "Abstract", "NeedsArgument", "Ready" }, creators.Select(c => c.TypeName).OrderBy(n => n));
                Assert.Equal(0, progress.First());
                Assert.Equal(100, progress.Last());
                // Progress values never decrease.
                Assert.Equal(progress.OrderBy(p => p), progress);
                Assert.IsAssignableFrom<IDisposable>(creators.Single(c => c.Match("Ready")).Create());

                var members = PlugInHelper.GetAllMembers<IDisposable>(folder, null).ToList();
                // Only Ready yields an instance; the two types without a usable constructor are
                // left out.
                Assert.Equal("Ready", Assert.Single(members).GetType().FullName);

                // past both plug-in folders' handlers, an assembly in neither is simply not found,
                // and one that the second folder holds resolves there
                var dependency = "Dependency" + Guid.NewGuid().ToString("N");
                // The empty second folder is scanned so that it takes part in assembly resolution;
                // the returned types are discarded.
                PlugInHelper.GetAllTypes<IDisposable>(second, null);
                Assert.Null(Type.GetType("Helper, " + dependency));
                // The dependency name carries a fresh GUID, so no earlier load in this process can
                // satisfy it.
                Compile(Path.Combine(second, dependency + ".dll"), "public class Helper { }");
                Assert.Equal(dependency, Assembly.Load(dependency).GetName().Name);
            }
            finally
            {
                Directory.Delete(folder, true);
                Directory.Delete(second, true);
            }
        }
    }
}
