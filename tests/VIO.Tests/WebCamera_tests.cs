/*
 * Starts a WebCamera on a free port and connects a TcpClient to this host's first address. It
 * sends one generated frame and decodes the received bytes as an image of the same size and
 * centre.
 */
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static VIO.Tests.Program_run;

namespace VIO.Tests
{
    public class WebCamera_tests
    {
        [Fact]
        public void A_client_that_connects_on_the_port_receives_the_JPEG_that_SendPic_sends()
        {
            // Port 0 lets the system choose a free port; the listener is stopped so WebCamera can
            // bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            WebCamera camera = new WebCamera(port);
            camera.Start();
#pragma warning disable 618
            // The address that Start() listens on: this machine's own.
            IPAddress server = Dns.GetHostByName(Dns.GetHostName()).AddressList[0];
#pragma warning restore 618
            using (TcpClient client = new TcpClient())
            {
                client.Connect(server, port);
                // The half second lets the server accept the client before SendPic, so there is a
                // connection to send to.
                Thread.Sleep(500);
                using (Bitmap frame = Frame(new Point(130, 90)))
                {
                    camera.SendPic(frame);
                }

                MemoryStream received = new MemoryStream();
                byte[] buffer = new byte[4096];
                // Only bytes already buffered are read; the loop stops as soon as none is pending.
                while (client.Available > 0)
                {
                    received.Write(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
                }
                received.Position = 0;
                using (Bitmap picture = new Bitmap(received))
                {
                    Assert.Equal(new Size(320, 240), picture.Size);
                    // The frame's white block covers (160, 120), so it must come through the JPEG
                    // round trip bright.
                    Assert.True(picture.GetPixel(160, 120).R > 200);
                }
            }
        }
    }
}
