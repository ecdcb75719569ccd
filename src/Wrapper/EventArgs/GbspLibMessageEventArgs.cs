using System;

using taltaTro.Hurricane.InterOp.Wrapper.Enums;

namespace taltaTro.Hurricane.InterOp.Wrapper.EventArgs
{
    /// <summary>
    /// The GBSPLib compiler message <see cref="System.EventArgs"/> parameters.
    /// </summary>
    public class GbspLibMessageEventArgs : System.EventArgs
    {
        #region Properties
        /// <summary>
        /// Returns the <see cref="MessageType"/>, either <see cref="MessageType.Output"/> or <see cref="MessageType.Error"/>.
        /// </summary>
        public MessageType Type { get; set; }

        /// <summary>
        /// Returns the message with the additionalInfo parsed to the placeholders.
        /// </summary>
        public string Message { get; set; }
        #endregion
    }
}
