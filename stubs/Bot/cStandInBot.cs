// A stand-in for a contestant's bot, which is a program outside this project. It speaks the
// server's protocol: every message is a 4-byte big-endian code; codes 1 and 2 come as whole
// 2048-byte buffers, the others as code, 4-byte big-endian size and that many ASCII bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace PWBot
{
    /// <summary>
    /// Connects to the server, registers its name and answers every state with orders computed
    /// from it: from its planet with the most ships, half of them to the nearest planet that it
    /// does not own.
    /// </summary>
    public class cStandInBot
    {
        #region Fields
        private const int CODE_NONE = 1;
        private const int CODE_REGISTER = 2;
        private const int CODE_BEGIN_PLAY = 3;
        private const int CODE_END_PLAY = 4;
        private const int CODE_PLAYING = 5;
        private const int WHOLE_BUFFER = 2048;
        private const int RESULT_WIN = 2;
        #endregion

        #region Methods
        /// <summary>
        /// Arguments: host (default localhost), port (default 8080), name.
        /// </summary>
        public static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "localhost";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            string name = args.Length > 2 ? args[2] : "StandInBot";
            bool won = Play(host, port, name);
            Console.WriteLine(name + (won ? " won" : " lost"));
            return 0;
        }

        /// <summary>
        /// Plays one match and returns whether the server said that this bot won.
        /// </summary>
        public static bool Play(string host, int port, string name)
        {
            using (TcpClient client = new TcpClient(host, port))
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    int code = ReadInt(stream);
                    if (code == CODE_NONE || code == CODE_REGISTER)
                    {
                        ReadExactly(stream, WHOLE_BUFFER - 4);
                        if (code == CODE_REGISTER)
                            Send(stream, CODE_REGISTER, name);
                        continue;
                    }
                    byte[] payload = ReadExactly(stream, ReadInt(stream));
                    if (code == CODE_END_PLAY)
                        return ToInt(payload, 0) == RESULT_WIN;
                    if (code == CODE_BEGIN_PLAY)
                        Send(stream, CODE_BEGIN_PLAY, "");
                    else if (code == CODE_PLAYING)
                        Send(stream, CODE_PLAYING, Orders(Encoding.ASCII.GetString(payload)) + "go\n");
                }
            }
        }

        /// <summary>
        /// The orders for a state in which this bot is player 1: half the ships of its largest
        /// planet to the nearest planet that it does not own, or none.
        /// </summary>
        public static string Orders(string state)
        {
            List<double[]> planets = new List<double[]>();
            foreach (string line in state.Split('\n'))
            {
                string[] tokens = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 6 && tokens[0] == "P")
                {
                    double[] planet = new double[5];
                    for (int i = 0; i < 5; i++)
                        planet[i] = double.Parse(tokens[i + 1], CultureInfo.InvariantCulture);
                    planets.Add(planet);
                }
            }
            int source = -1;
            for (int i = 0; i < planets.Count; i++)
            {
                if (planets[i][2] == 1 && (source == -1 || planets[i][3] > planets[source][3]))
                    source = i;
            }
            if (source == -1 || planets[source][3] < 2)
                return "";
            int destination = -1;
            double best = double.MaxValue;
            for (int i = 0; i < planets.Count; i++)
            {
                double dx = planets[i][0] - planets[source][0];
                double dy = planets[i][1] - planets[source][1];
                if (planets[i][2] != 1 && dx * dx + dy * dy < best)
                {
                    best = dx * dx + dy * dy;
                    destination = i;
                }
            }
            if (destination == -1)
                return "";
            return source + " " + destination + " " + (int)(planets[source][3] / 2) + "\n";
        }

        /// <summary>
        /// Sends code, size and ASCII text in one write, as the server reads one message a receive.
        /// </summary>
        private static void Send(Stream stream, int code, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            byte[] message = new byte[8 + data.Length];
            ToBytes(code).CopyTo(message, 0);
            ToBytes(data.Length).CopyTo(message, 4);
            data.CopyTo(message, 8);
            stream.Write(message, 0, message.Length);
        }

        private static int ReadInt(Stream stream)
        {
            return ToInt(ReadExactly(stream, 4), 0);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException("The server closed the connection.");
                read += n;
            }
            return buffer;
        }

        private static byte[] ToBytes(int value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static int ToInt(byte[] bytes, int offset)
        {
            return bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
        }
        #endregion
    }
}
