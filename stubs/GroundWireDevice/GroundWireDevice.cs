// Stand-in for the ground-wire lock controller, a device that is not rebuilt here. It listens on
// a TCP port of this machine and answers each command frame (command byte, data length, data)
// with one byte: 1 when it knows the command (0x30 closes the wire), 0 otherwise. It keeps the
// commands it carried out, so a caller can see what reached it.
// Start: mono GroundWireDevice.exe [port]   (port 9030 by default; stops on Enter)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GroundWireDevice
{
    public class GroundWireDevice
    {
        public const byte CloseWire = 0x30;

        private readonly TcpListener listener;
        private readonly List<byte> executed = new List<byte>();

        public GroundWireDevice(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>The commands carried out so far, in order.</summary>
        public IList<byte> Executed { get { lock (executed) return executed.ToArray(); } }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    int command;
                    while ((command = stream.ReadByte()) >= 0)
                    {
                        int length = stream.ReadByte();
                        for (int i = 0; i < length; i++) stream.ReadByte();
                        bool known = command == CloseWire;
                        if (known) lock (executed) executed.Add((byte)command);
                        stream.WriteByte(known ? (byte)1 : (byte)0);
                    }
                }
                catch (IOException) { }
            }
        }

        public static void Main(string[] args)
        {
            var device = new GroundWireDevice(args.Length > 0 ? int.Parse(args[0]) : 9030);
            device.Start();
            Console.WriteLine("Ground-wire device stand-in listening on 127.0.0.1:" + device.Port);
            Console.ReadLine();
            device.Stop();
        }
    }
}
