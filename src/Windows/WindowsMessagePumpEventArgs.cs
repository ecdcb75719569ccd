/*
 * Passes one Windows Forms message to event handlers; it is set in the constructor and cannot be
 * replaced afterwards.
 */
using System;
using System.Windows.Forms;

namespace taltaTro.Hurricane.InterOp.Windows
{
    public class WindowsMessagePumpEventArgs : System.EventArgs
    {
        public Message Message { get; private set; }

        public WindowsMessagePumpEventArgs(Message message)
        {
            this.Message = message;
        }
    }
}
