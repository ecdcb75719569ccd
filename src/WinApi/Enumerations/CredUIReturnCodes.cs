/*
 * Return values of CredUIPromptForCredentials; 1223 means the user cancelled the dialog.
 */
namespace taltaTro.Hurricane.InterOp.WinApi.Enumerations
{
    public enum CredUIReturnCodes
    {
        NO_ERROR = 0,
        ERROR_CANCELLED = 1223
    }
}
