namespace taltaTro.Hurricane.InterOp.Wrapper.Enums
{
    /// <summary>
    /// Result of a GBSPLib compile stage.
    /// </summary>
    public enum GBSP_RETVAL
    {
        GBSP_ERROR = 0,
        GBSP_OK = 1,
        GBSP_CANCEL = 2
    }
}
