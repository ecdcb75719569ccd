namespace taltaTro.Hurricane.InterOp.Wrapper.Enums
{
    /// <summary>
    /// Which compiler callback a message came through.
    /// </summary>
    public enum MessageType
    {
        Output,
        Error
    }
}
