/*
 * Loads matching assembly files from a directory tree into the current AppDomain, then runs the
 * base activator's type loading and start. Start calls JustLoadTypes, which hooks an
 * AssemblyResolve handler and finds the files. Each file passes through TryLoad to Load before the
 * base type loading is called. The path and pattern must be set first, by a constructor or by
 * Start(path, pattern).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace taltaTro.Hurricane.InterOp.Reflection
{
    public class ExternalTypeActivator<T> : TypeActivator<T>
    {
        private readonly ConcurrentBag<Assembly> _externalLoadedAssemblies = new ConcurrentBag<Assembly>();
        private          string                  _pattern;
        private string _path;

        public ExternalTypeActivator()
        {
        }

        public ExternalTypeActivator(string path, string pattern)
        {
            _pattern = pattern;
            _path = path;
        }

        /// <summary>
        /// Declared with new, so a call through a TypeActivator&lt;T&gt; reference runs the base
        /// Start and skips the external files.
        /// </summary>
        public new void Start()
        {
            this.JustLoadTypes();
            base.Start();
        }

        /// <summary>
        /// Returns the base result. If finding files, loading or the base call throws, it returns
        /// null and unhooks the handler, as happens when no path was set.
        /// </summary>
        public new IEnumerable<Type> JustLoadTypes(bool multicore = true)
        {
            // Removed first, so that calling again does not subscribe the handler twice. After a
            // success it stays, because the loaded assemblies resolve each other through it
            // whenever their code runs.
            AppDomain.CurrentDomain.AssemblyResolve -= this.CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomain_AssemblyResolve;

            try
            {
                var files = this.GetAssemblyFiles();
                this.LoadAssemblies(files);
                return base.JustLoadTypes(multicore);
            }
            catch (Exception)
            {
            }

            AppDomain.CurrentDomain.AssemblyResolve -= this.CurrentDomain_AssemblyResolve;

            return null;
        }

        /// <summary>
        /// Answers a failed lookup with a loaded assembly of exactly the same full name, or returns
        /// null to let the lookup fail.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (args.Name == assembly.FullName)
                {
                    return assembly;
                }
            }

            return null;
        }


        public void Start(string path, string pattern)
        {
            _pattern = pattern;
            _path = path;
            this.Start();
        }

        private void LoadAssemblies(IEnumerable<string> assemblyFiles)
        {
            if (assemblyFiles == null)
                return;

            foreach (var assemblyFile in assemblyFiles)
                TryLoad(assemblyFile);
        }

        private IEnumerable<string> GetAssemblyFiles()
        {
            // Searches all subfolders as well; a missing directory throws here.
            return Directory.GetFiles(_path, _pattern, SearchOption.AllDirectories).ToList();
        }

        /// <summary>
        /// Returns false on any failure, so one bad file does not stop the others.
        /// </summary>
        public bool TryLoad(string filename)
        {
            try
            {
                if (Debugger.IsAttached)
                {
                    Console.WriteLine($"Hurricane TypeActivator: Loading '{filename}'");
                }

                this.Load(filename);
                return true;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached)
                {
                    Console.WriteLine($"Hurricane TypeActivator: - {e}");
                }

                return false;
            }
        }

        public void Load(string filename)
        {
            var data = File.ReadAllBytes(filename);
            // Reads the assembly's identity without making its code runnable. Loading the same
            // file twice finds the first copy in the loop below and stops.
            var reflectionOnlyAssembly = Assembly.ReflectionOnlyLoad(data);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (reflectionOnlyAssembly.FullName == assembly.FullName)
                {
                    return;
                }
            }

            this._externalLoadedAssemblies.Add(Assembly.Load(data));
        }
    }
}
