/*
 * Flag bits for CredUIPromptForCredentials; combine them with bitwise OR.
 */
using System;

namespace taltaTro.Hurricane.InterOp.WinApi.Enumerations
{
    [Flags]
    public enum CREDUI_FLAGS
    {
        ALWAYS_SHOW_UI = 0x80,
        GENERIC_CREDENTIALS = 0x40000
    }
}
