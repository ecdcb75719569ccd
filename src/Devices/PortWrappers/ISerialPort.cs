namespace taltaTro.Hurricane.InterOp.Devices.PortWrappers
{
    /// <summary>
    /// The members of System.IO.Ports.SerialPort that SerialPortController uses, so that the
    /// caller can hand in a port.
    /// </summary>
    public interface ISerialPort
    {
        string PortName { get; set; }
        bool IsOpen { get; }
        int ReadTimeout { get; set; }
        int BytesToRead { get; }

        void Open();
        void Close();
        string[] GetPortNames();
        void DiscardInBuffer();
        void Write(char[] buffer, int offset, int count);
        int ReadByte();
    }
}
