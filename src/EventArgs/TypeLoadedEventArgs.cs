namespace taltaTro.Hurricane.InterOp.EventArgs
{
    /// <summary>
    /// Carries an instance that a type activator has just created.
    /// </summary>
    public class TypeLoadedEventArgs<T> : System.EventArgs
    {
        public T Instance { get; private set; }

        public TypeLoadedEventArgs(T instance)
        {
            Instance = instance;
        }
    }
}
