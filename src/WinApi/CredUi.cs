using System;
using System.Runtime.InteropServices;
using System.Text;
using taltaTro.Hurricane.InterOp.WinApi.Enumerations;
using taltaTro.Hurricane.InterOp.WinApi.Structs;

namespace taltaTro.Hurricane.InterOp.WinApi
{
    /// <summary>
    ///     P/Invoke class for the credential user interface API.
    /// </summary>
    public static class CredUi
    {
        /// <summary>
        ///     Shows a dialog box that accepts credentials from a user.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        public static extern CredUIReturnCodes CredUIPromptForCredentials(ref CREDUI_INFO pUiInfo, string pszTargetName,
            IntPtr reserved, int dwAuthError, StringBuilder pszUserName, int ulUserNameMaxChars,
            StringBuilder pszPassword, int ulPasswordMaxChars, ref bool pfSave, CREDUI_FLAGS dwFlags);
    }
}
