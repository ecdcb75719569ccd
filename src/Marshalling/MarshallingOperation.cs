namespace taltaTro.Hurricane.InterOp.Marshalling
{
    /// <summary>
    /// Map reads bytes into an object; UnMap writes an object to bytes.
    /// </summary>
    public enum MarshallingOperation
    {
        Map,
        UnMap
    }
}
