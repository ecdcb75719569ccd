/*
 * Drives SerialPortController over a LoopbackSerialPort with a 100 ms read timeout, so each
 * command comes back as its own reply.
 */
using System;
using System.IO;
using taltaTro.Hurricane.InterOp.Devices.PortWrappers;
using taltaTro.Hurricane.InterOp.Stubs;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    public class SerialPortControllerTests
    {
        private readonly LoopbackSerialPort _port = new LoopbackSerialPort("COM3") { ReadTimeout = 100 };

        [Fact]
        public void TheReplyIsReadAndThePortLeftAsItWas()
        {
            var controller = new SerialPortController(_port);

            // Reading 3 characters leaves the "\r" unread, and a port the controller opened itself
            // is closed again afterwards.
            Assert.Equal("ID?", controller.GetReturnValue("ID?\r", 3));
            Assert.False(_port.IsOpen);

            controller.OpenPort();
            // After OpenPort the controller leaves the port open, and all 4 characters come back.
            Assert.Equal("ID?\r", controller.GetReturnValue("ID?\r", 4));
            Assert.True(_port.IsOpen);
        }

        [Fact]
        public void AShortReplyTimesOutListingTheBytesReceived()
        {
            var error = Assert.Throws<TimeoutException>(() => new SerialPortController(_port).GetReturnValue("AB", 5));

            // Two bytes arrive where five are wanted; the message lists them as the codes 65 and
            // 66.
            Assert.Contains("'6566'", error.Message);
            Assert.False(_port.IsOpen);
        }

        [Fact]
        public void AnUnlistedPortOrAnEmptyCommandIsRefused()
        {
            var controller = new SerialPortController(_port);

            Assert.Throws<ArgumentNullException>(() => controller.GetReturnValue("", 1));
            // A port name missing from GetPortNames is refused with IOException.
            _port.PortName = "COM9";
            Assert.Throws<IOException>(() => controller.GetReturnValue("ID?", 3));
        }
    }
}
