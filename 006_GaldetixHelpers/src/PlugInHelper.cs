/*
 * Scans a folder for .dll files, loads each one and collects every type assignable to T, either as
 * created instances or as Creator wrappers that build instances later. The first time a folder is
 * used, an AppDomain-wide AssemblyResolve handler is registered for it and the folder is recorded
 * in paths, so each folder gets one handler, which is never removed. Progress goes to an optional
 * callback as a percentage. A file or type that throws during the scan is passed over, so the scan
 * goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Galdetix.Helpers
{
    public static class PlugInHelper
    {
        /// <summary>
        /// Folders that already have a resolve handler; shared by both scans and kept for the whole
        /// process.
        /// </summary>
        private static List<string> paths;
        static PlugInHelper()
        {
            paths = new List<string>();
        }

        [Obsolete]
        public static IEnumerable<T> GetAllMembers<T>(string path, Action<int> reportPercentProgress)
        {
            // A null path skips registration, but Directory.GetFiles below then throws
            // ArgumentNullException.
            if (path != null && !paths.Contains(path))
            {
                // Dependencies are looked for as name.dll in the same folder as the plug-ins. A
                // name not there gives null, so other handlers and lookups still get their turn.
                ResolveEventHandler handler = new ResolveEventHandler((sender, args) =>
                {
                    AssemblyName name = new AssemblyName(args.Name);
                    string file = Path.Combine(path, $"{name.Name}.dll");
                    return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                });

                AppDomain.CurrentDomain.AssemblyResolve += handler;

                paths.Add(path);
            }
            if (reportPercentProgress != null)
            {
                reportPercentProgress(0);
            }
            List<T> members = new List<T>();
            // Progress is the share of files started: with 4 files the callback gets 0, 0, 25, 50,
            // 75 and then 100. With no files the loop never divides, and only 0 and 100 are sent.
            string[] files = Directory.GetFiles(path, "*.dll");
            for (int index = 0; index < files.Length; index++)
            {
                if (reportPercentProgress != null)
                {
                    reportPercentProgress(index * 100 / files.Length);
                }
                try
                {
                    // LoadFile does not probe the plug-in folder for dependencies, so those come
                    // through the resolve handler registered above.
                    Assembly pAssembly = Assembly.LoadFile(files[index]);
                    Type[] pTypes;
                    try
                    {
                        pTypes = pAssembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // Only the types that loaded are kept; the failed ones are null entries,
                        // and IsAssignableFrom(null) is false, so they are skipped.
                        pTypes = e.Types;
                    }
                    foreach (Type item in pTypes)
                    {
                        try
                        {
                            if (typeof(T).IsAssignableFrom(item))
                            {
                                // Types that cannot be created, such as interfaces, abstract
                                // classes or ones without a public parameterless constructor,
                                // throw here and are left out by the empty catch.
                                members.Add((T)Activator.CreateInstance(item));
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {

                }
            }
            if (reportPercentProgress != null)
            {
                reportPercentProgress(100);
            }
            return members;
        }

        /// <summary>
        /// Holds one plug-in type and creates a new instance of it each time Create is called.
        /// </summary>
        public class Creator<T>
        {
            private readonly Type type;
            public Creator(Type type)
            {
                this.type = type;
            }

            public T Create()
            {
                return (T)Activator.CreateInstance(type);
            }

            /// <summary>
            /// Matches the full name exactly or by a trailing dotted part: for A.B.Foo, "A.B.Foo",
            /// "B.Foo" and "Foo" match, but "BFoo" does not.
            /// </summary>
            public bool Match(string name)
            {
                if (type != null)
                {
                    if (string.Equals(type.FullName, name))
                    {
                        return true;
                    }
                    if (type.FullName.EndsWith("." + name))
                    {
                        return true;
                    }
                }
                return false;
            }

            public string TypeName
            {
                get
                {
                    if (type != null)
                    {
                        return type.FullName;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Same folder scan as GetAllMembers, including the same resolve handler for each new
        /// folder, but nothing is constructed while scanning. Matching types, abstract ones
        /// included, are only wrapped, and any that cannot be constructed fail when Create is
        /// called.
        /// </summary>
        public static IEnumerable<Creator<T>> GetAllTypes<T>(string path, Action<int> reportPercentProgress)
        {
            if (path != null && !paths.Contains(path))
            {
                ResolveEventHandler handler = new ResolveEventHandler((sender, args) =>
                {
                    AssemblyName name = new AssemblyName(args.Name);
                    string file = Path.Combine(path, $"{name.Name}.dll");
                    return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                });

                AppDomain.CurrentDomain.AssemblyResolve += handler;

                paths.Add(path);
            }
            if (reportPercentProgress != null)
            {
                reportPercentProgress(0);
            }
            List<Creator<T>> result = new List<Creator<T>>();
            string[] files = Directory.GetFiles(path, "*.dll");
            for (int index = 0; index < files.Length; index++)
            {
                if (reportPercentProgress != null)
                {
                    reportPercentProgress(index * 100 / files.Length);
                }
                try
                {
                    Assembly pAssembly = Assembly.LoadFile(files[index]);
                    Type[] pTypes;
                    try
                    {
                        pTypes = pAssembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        pTypes = e.Types;
                    }
                    foreach (Type item in pTypes)
                    {
                        try
                        {
                            if (typeof(T).IsAssignableFrom(item))
                            {
                                result.Add(new Creator<T>(item));
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {

                }
            }
            if (reportPercentProgress != null)
            {
                reportPercentProgress(100);
            }
            return result;
        }
    }
}
