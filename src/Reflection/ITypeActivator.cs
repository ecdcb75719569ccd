/*
 * Contract of an activator that reports created T instances through HasInstanceLoaded and lists
 * them in LoadedTypeInstances.
 */
using System;
using System.Collections.Generic;
using taltaTro.Hurricane.InterOp.EventArgs;

namespace taltaTro.Hurricane.InterOp.Reflection
{
    public interface ITypeActivator<T>
    {
        event EventHandler<TypeLoadedEventArgs<T>> HasInstanceLoaded;

        List<T> LoadedTypeInstances { get; }

        void Start();

        IEnumerable<Type> JustLoadTypes(bool multicore = true);
    }
}
