// Stand-in for the motion-capture server: serves the channel names and frames of a scene file over TCP.
// Scene file: a line whose whitespace-separated parts all parse as numbers (invariant culture) is a frame,
// one number a channel; every other non-empty line is a channel name, in channel order. Blank lines are
// skipped. Each connection starts at the first frame; each data request gets the next frame, starting
// over after the last.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Nexus
{
    public class NexusServer
    {
        private const int EClose = 0;
        private const int EInfo = 1;
        private const int EData = 2;
        private const int EReply = 1;

        private readonly List<string> names = new List<string>();
        private readonly List<double[]> frames = new List<double[]>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        public NexusServer(string scenePath)
        {
            foreach (string line in File.ReadAllLines(scenePath))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                double[] values = new double[parts.Length];
                bool isframe = true;
                for (int i = 0; i < parts.Length && isframe; i++)
                    isframe = double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
                if (isframe) frames.Add(values);
                else names.Add(line.Trim());
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the given port (0 = a free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Stops listening and closes the open connections.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients) client.Close();
                clients.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    Thread serve = new Thread(() => Serve(client));
                    serve.IsBackground = true;
                    serve.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            int next = 0;
            try
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream);
                BinaryWriter writer = new BinaryWriter(new BufferedStream(stream));
                while (true)
                {
                    int packet = reader.ReadInt32();
                    reader.ReadInt32();
                    if (packet == EClose) break;
                    writer.Write(packet);
                    writer.Write(EReply);
                    if (packet == EInfo)
                    {
                        writer.Write(names.Count);
                        foreach (string name in names)
                        {
                            writer.Write(name.Length);
                            writer.Write(Encoding.ASCII.GetBytes(name));
                        }
                    }
                    else if (packet == EData)
                    {
                        double[] values = frames[next];
                        next = (next + 1) % frames.Count;
                        writer.Write(values.Length);
                        foreach (double value in values) writer.Write(value);
                    }
                    writer.Flush();
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (clients) clients.Remove(client);
            client.Close();
        }
    }
}
