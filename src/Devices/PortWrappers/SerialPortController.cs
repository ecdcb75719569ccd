/*
 * Sends a text command over a serial port and reads back a reply of a fixed byte count.
 * GetReturnValue opens the port only if it was closed and clears pending input. It writes the
 * command, then reads single bytes until the expected count is reached, waiting up to the port's
 * ReadTimeout for each byte. Before opening, closing or querying, each step checks that the port
 * name is among the names the port reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace taltaTro.Hurricane.InterOp.Devices.PortWrappers {
    public class SerialPortController {
        public ISerialPort SerialPort { get; private set; }

        public SerialPortController(ISerialPort serialPort) {
            SetSerialPort(serialPort);
        }

        /// <summary>
        /// Rejects null so the other members can use SerialPort without checks; the port can also
        /// be replaced after construction.
        /// </summary>
        public void SetSerialPort(ISerialPort serialPort) {
            if (serialPort == null) {
                throw new ArgumentNullException("serialPort");
            }

            SerialPort = serialPort;
        }

        /// <summary>
        /// Throws IOException instead of returning false when the port name is not listed.
        /// </summary>
        public bool IsSerialPortOpen() {
            if (!ComPortExists()) {
                throw new IOException($"{SerialPort.PortName} not available");
            }

            return SerialPort.IsOpen;
        }

        public void OpenPort() {
            if (!ComPortExists()) {
                throw new IOException($"{SerialPort.PortName} not available");
            }

            if (!SerialPort.IsOpen) {
                SerialPort.Open();
            }
        }

        /// <summary>
        /// Unlike OpenPort, calls Close whether or not the port is open.
        /// </summary>
        public void ClosePort() {
            if (!ComPortExists()) {
                throw new IOException($"{SerialPort.PortName} not available");
            }

            SerialPort.Close();
        }

        public bool ComPortExists() {
            return SerialPort.GetPortNames().Contains(SerialPort.PortName);
        }

        /// <summary>
        /// An empty command is rejected with ArgumentNullException, the same as null.
        /// </summary>
        public string GetReturnValue(string command, int expectedResultLength) {
            if (String.IsNullOrEmpty(command)) {
                throw new ArgumentNullException("command");
            }

            // Leaves the port as it was found. It is opened only for this call and closed again if
            // it was closed before, also when no reply comes.
            var alreadyOpen = IsSerialPortOpen();

            if (!alreadyOpen) {
                OpenPort();
            }

            try {
                return GetComPortResult(command, expectedResultLength);
            } finally {
                if (!alreadyOpen) {
                    ClosePort();
                }
            }
        }

        private string GetComPortResult(string command, int expectedResultLength) {
            // Drops bytes left from earlier traffic so they are not counted as part of this reply.
            SerialPort.DiscardInBuffer();
            SerialPort.Write(command.ToCharArray(), 0, command.Length);

            var receivedBytes = ReadPortBuffer(expectedResultLength);

            return Encoding.ASCII.GetString(receivedBytes.ToArray());
        }

        /// <summary>
        /// Returns as soon as expectedResultLength bytes are read, leaving any later bytes in the
        /// buffer; with 0 or less it still waits for one byte and returns it.
        /// </summary>
        private List<byte> ReadPortBuffer(int expectedResultLength) {
            var receivedBytes = new List<byte>();

            while (CanRead()) {
                var readByte = (byte)SerialPort.ReadByte();
                receivedBytes.Add(readByte);

                if (receivedBytes.Count >= expectedResultLength) {
                    return receivedBytes;
                }
            }

            throw new TimeoutException(
                $"Timeout ({SerialPort.ReadTimeout}) occured before byteLength of {expectedResultLength} was reached! (Received Data: '{ConvertByteListToString(receivedBytes)}')"
            );
        }

        /// <summary>
        /// The window is ReadTimeout milliseconds and restarts for each byte, so a 10 byte reply
        /// with ReadTimeout 500 may take up to about 5 seconds in all; a zero or negative
        /// ReadTimeout gives no window.
        /// </summary>
        private bool CanRead() {
            var chanceToRead = DateTime.Now + TimeSpan.FromMilliseconds(SerialPort.ReadTimeout);

            while (DateTime.Now < chanceToRead) {
                if (SerialPort.BytesToRead > 0) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes each byte as its decimal number with no separator, so bytes 79 and 75 give
        /// "7975".
        /// </summary>
        private static string ConvertByteListToString(IEnumerable<byte> bytes) {
            var sb = new StringBuilder();

            foreach (var b in bytes) {
                sb.Append(b);
            }

            return sb.ToString();
        }
    }
}
