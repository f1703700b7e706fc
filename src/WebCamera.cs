/*
 * Runs a single-client TCP server that shows text messages received from the client and sends it
 * JPEG-encoded bitmaps. Start binds and begins one asynchronous accept. The accept callback stores
 * the socket in Client and starts a receive loop: each completed read is decoded, shown and
 * re-armed until the peer closes. SendPic writes to the same Client socket, so it works only after
 * a connection has been accepted. The public connected and sending flags are state for callers to
 * poll.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using System.Media;


namespace VIO
{
    public class WebCamera
    {
        Socket SocketServer;
        Socket Client;

        /// <summary>
        /// Static, so a single 256-byte buffer serves every instance. One read decodes at most 128
        /// UTF-16 characters. A longer message arrives over several reads, and each part is shown
        /// separately, so a "connected" split across reads would not match.
        /// </summary>
        static byte[] MyBuff = new byte[256];

        public bool connected;
        public bool sending;

        int port;

        public WebCamera(int argport)
        {
            port = argport;
        }

        public void Start()
        {
            // Listens only on the first address returned for the local host name, not on all
            // interfaces, so the client must connect to that address and port.
            IPAddress serverIP = Dns.GetHostByName(Dns.GetHostName()).AddressList[0];
           
            SocketServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SocketServer.Bind(new IPEndPoint(serverIP, port));
            SocketServer.Listen(1);            
            // BeginAccept is issued once, and the callback does not issue it again, so only the
            // first client is taken. The listening socket is passed as state so the callback can
            // call EndAccept on it.
            SocketServer.BeginAccept(new AsyncCallback(SurDemandeConnection), SocketServer);
        }
       
        void SurDemandeConnection(IAsyncResult iar)
        {
            Socket srv = (Socket)iar.AsyncState;
            Client = srv.EndAccept(iar);

            InitialiserReception(Client);
        }

        void InitialiserReception(Socket s)
        {
            AsyncCallback recv = new AsyncCallback(Reception);
            s.BeginReceive(MyBuff, 0, MyBuff.Length, SocketFlags.None, recv, s);
        }

        void Reception(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            int recv;
            try
            {
                recv = client.EndReceive(iar);
            }
            catch (SocketException)
            {
                // The client dropped the connection: closed below as an ended one.
                recv = 0;
            }
            if (recv > 0)
            {
                // Decodes as UTF-16, so the client must send Unicode text; for example,
                // "connected" arrives as 18 bytes.
                string msg = Encoding.Unicode.GetString(MyBuff, 0, recv);
                // The message box blocks this callback thread, so the next BeginReceive is not
                // posted until the box is dismissed.
                MessageBox.Show(msg);
                if (msg == "connected")
                {
                    connected = true;
                }
                InitialiserReception(client);
            }
            else
            {
                client.Close();
            }
        }

        /// <summary>
        /// Bitmapをクライアントに送る
        /// </summary>
        /// <param name="pic">送るBitmap</param>
        public void SendPic(Bitmap pic)
        {
            MemoryStream ms = new MemoryStream();
            pic.Save(ms, ImageFormat.Jpeg);
 
            byte[] data = ms.ToArray();   // 画像のバイト配列

            // Sends the raw JPEG bytes with no length prefix or delimiter, so the receiver must
            // find where each image ends. Client is null until a client connects, so calling this
            // earlier throws.
            Client.Send(data);

            ms.Close();
            Thread.Sleep(500);
            sending = false;
        }

        #region bitmap関連、使わないけど

        /// <summary>
        /// Bitmapをバイト列にして返す
        /// </summary>
        /// <param name="bmp">入力Bitmap</param>
        /// <returns>Bitmapのpixel列</returns>
        byte[] BmpToBytes_Unsafe(Bitmap bmp)
        {
            BitmapData bmpdata = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // Stride includes GDI+ row padding to a multiple of 4 bytes; for example, a 10x5 image
            // gives 10*3=30, padded to 32, so 32*5 = 160 bytes.
            int numbytes = bmpdata.Stride * bmp.Height;
            byte[] bytedata = new byte[numbytes];
            IntPtr ptr = bmpdata.Scan0;

            System.Runtime.InteropServices.Marshal.Copy(ptr, bytedata, 0, numbytes);
            bmp.UnlockBits(bmpdata);

            return bytedata;
        }

        /// <summary>
        /// Bitmapをバイト列にして返す
        /// </summary>
        /// <param name="bmp">入力Bitmap</param>
        /// <returns>Bitmapのpixel列</returns>
        byte[] BmpToBytes_MemStream(Bitmap bmp)
        {
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Jpeg);
            byte[] bmpBytes = ms.ToArray();
            // Disposes the caller's bitmap, so it cannot be used after this call.
            bmp.Dispose();

            ms.Close();

            return bmpBytes;
        }

        private byte[] ConvertImageToByteArray(string filename)
        {
            Stream stream = File.OpenRead(filename);
            byte[] buffer = new byte[stream.Length];
            try
            {
                stream.Read(buffer, 0, (int)stream.Length);
                using (MemoryStream stream1 = new MemoryStream(buffer, 0, buffer.Length))
                {
                    stream1.Write(buffer, 0, buffer.Length);                    
                }
            }
            catch (Exception)
            {                
                throw;
            }
            return buffer;
        }

        void SendData(IAsyncResult iar)
        {            
            Socket remote = (Socket)iar.AsyncState;
            remote.EndSend(iar);

            sending = false;
        }

        #endregion
    }
}
