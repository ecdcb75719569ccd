/*
 * Finds each concrete class in the loaded assemblies that can be assigned to T, creates one
 * instance of each with the constructor arguments given at construction, and keeps them in
 * LoadedTypeInstances. Start does both steps, and JustLoadTypes only finds the types. Failures are
 * swallowed: an assembly whose types cannot be read adds no types, and a type whose constructor
 * fails is skipped. HasInstanceLoaded fires once for each instance created, on the thread that
 * called Start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using taltaTro.Hurricane.Extensions;
using taltaTro.Hurricane.InterOp.EventArgs;

namespace taltaTro.Hurricane.InterOp.Reflection
{
    public class TypeActivator<T> : ITypeActivator<T>, IDisposable
    {
        public event EventHandler<TypeLoadedEventArgs<T>> HasInstanceLoaded; 
        /// <summary>
        /// Null until Start has run.
        /// </summary>
        public List<T> LoadedTypeInstances { get; internal set; }

        private object[] _ctor;

        /// <summary>
        /// The same arguments go to every type, so types without a constructor that matches them
        /// are skipped when instances are created.
        /// </summary>
        public TypeActivator(params object[] ctor)
        {
            _ctor = ctor;
        }

        public void Start()
        {
            // A ConcurrentBag keeps no set order, so the order of creation, of events and of the
            // final list does not follow assembly order.
            var types = new ConcurrentBag<Type>(JustLoadTypes());

            var instances = new ConcurrentBag<T>();
            foreach (var type in types)
            {
                TryCreateInstance(type, instances);
            }

            LoadedTypeInstances = new List<T>(instances);

            try
            {
                types.Clear();
                instances.Clear();
            }
            catch (Exception)
            {
            }
        }
        public IEnumerable<Type> JustLoadTypes(bool multicore = true)
        {
            var typeList = new ConcurrentBag<Type>();
            // In parallel mode, assemblies are scanned on several workers, and the ConcurrentBag
            // accepts their Adds at the same time.
            if (multicore)
            {
                Parallel.ForEach(AppDomain.CurrentDomain.GetAssemblies(), assembly =>
                {
                    AddRange(SearchTypes(assembly), typeList);
                });
            }
            else
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    AddRange(SearchTypes(assembly), typeList);
                }
            }
            
            return typeList;
        }

        private void TryCreateInstance(Type type, ConcurrentBag<T> instanceList)
        {
            try
            {
                var instance = Activator.CreateInstance(type, _ctor);
                instanceList.Add((T)instance);

                // The event is raised after the instance has been added to the list.
                if(HasInstanceLoaded != null)
                    HasInstanceLoaded(this, new TypeLoadedEventArgs<T>((T)instance));
            }
            catch (Exception)
            {

            }
        }

        

        private bool IsAssemblyAlreadyLoaded(AssemblyName assemblyName)
        {
            foreach (var loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assemblyName.FullName == loadedAssembly.FullName)
                {
                    return true;
                }
            }
            return false;
        }

        private ConcurrentBag<TItem> AddRange<TItem>(IEnumerable<TItem> enumerable, ConcurrentBag<TItem> concurrentBag)
        {
            foreach (var item in enumerable)
            {
                concurrentBag.Add(item);
            }
            return concurrentBag;
        }

        private IEnumerable<Type> SearchTypes(Assembly assembly)
        {
            var typeList = new ConcurrentBag<Type>();
            try
            {
                // GetTypes throws if any type in the assembly cannot be loaded, and the catch then
                // makes the whole assembly add nothing.
                foreach (var type in assembly.GetTypes())
                {
                    if (type == typeof(T) || typeof(T).IsAssignableFrom(type))
                    {
                        // Interfaces and abstract types cannot be created, so they are not
                        // collected.
                        if (!type.IsInterface && !type.IsAbstract)
                        {
                            typeList.Add(type);
                        }
                    }
                }

                var results = new List<Type>(typeList);
                typeList.Clear();

                return results;
            }
            catch
            {
                return new List<Type>();
            }
        }

        /// <summary>
        /// Clears the instance list, drops every event handler and releases the constructor
        /// arguments.
        /// </summary>
        public void Dispose()
        {
            if (LoadedTypeInstances != null)
                LoadedTypeInstances.Clear();

            HasInstanceLoaded = null;
            _ctor = null;
        }
    }
}
