/*
 * Shows the Windows credential prompt and returns what the user typed, along with a flag telling
 * whether the prompt reported success.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using taltaTro.Hurricane.InterOp.WinApi;
using taltaTro.Hurricane.InterOp.WinApi.Enumerations;
using taltaTro.Hurricane.InterOp.WinApi.Structs;

namespace taltaTro.Hurricane.InterOp.Windows
{
    public static class WindowsCredentialsForm
    {
        public static RequestedCredentials Request(string title = "User Login")
        {
            var userNameStringBuilder = new StringBuilder(100);
            var passwordStringBuilder = new StringBuilder(100);

            // cbSize must hold the structure's own size before the call.
            CREDUI_INFO credui = new CREDUI_INFO();
            credui.cbSize = Marshal.SizeOf(credui);
            bool save = false;
            CREDUI_FLAGS flags = CREDUI_FLAGS.ALWAYS_SHOW_UI | CREDUI_FLAGS.GENERIC_CREDENTIALS;
            // Both buffers hold 100 characters, and that capacity is passed with each one so the
            // prompt keeps its input within it.
            CredUIReturnCodes result = CredUi.CredUIPromptForCredentials(ref credui, title, IntPtr.Zero, 0, userNameStringBuilder, 100, passwordStringBuilder, 100, ref save, flags);

            // User name and password are returned even when the prompt fails, so callers must
            // check RequestSucceeded first.
            return new RequestedCredentials()
            {
                RequestSucceeded = result == CredUIReturnCodes.NO_ERROR,
                UserName = userNameStringBuilder.ToString(),
                Password = passwordStringBuilder.ToString()
            };
        }
    }

    public class RequestedCredentials
    {
        public bool RequestSucceeded { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
