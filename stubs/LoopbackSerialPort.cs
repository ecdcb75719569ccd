using System;
using System.Collections.Generic;
using System.Text;
using taltaTro.Hurricane.InterOp.Devices.PortWrappers;

namespace taltaTro.Hurricane.InterOp.Stubs
{
    /// <summary>
    /// Stand-in for a serial device: an ISerialPort with a loopback plug, so what is written comes
    /// back as input. The machine's only port is the name it was made with.
    /// </summary>
    public class LoopbackSerialPort : ISerialPort
    {
        private readonly Queue<byte> _input = new Queue<byte>();
        private readonly string[] _portNames;

        public LoopbackSerialPort(string portName)
        {
            PortName = portName;
            _portNames = new[] { portName };
        }

        public string PortName { get; set; }
        public bool IsOpen { get; private set; }
        public int ReadTimeout { get; set; } = 500;
        public int BytesToRead => _input.Count;

        public void Open() => IsOpen = true;

        public void Close() => IsOpen = false;

        public string[] GetPortNames() => (string[])_portNames.Clone();

        public void DiscardInBuffer() => _input.Clear();

        public void Write(char[] buffer, int offset, int count)
        {
            if (!IsOpen)
                throw new InvalidOperationException("The port is closed.");

            foreach (var b in Encoding.ASCII.GetBytes(buffer, offset, count))
                _input.Enqueue(b);
        }

        public int ReadByte()
        {
            if (_input.Count == 0)
                throw new TimeoutException("No byte to read.");

            return _input.Dequeue();
        }
    }
}
