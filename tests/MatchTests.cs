using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PWBot;
using PWCore.IO;
using PWCore.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PWCore.Tests
{
    /// <summary>
    /// Whole matches and their players over TCP on the loopback address, most on Map/map0.txt of
    /// the tests' own data.
    /// </summary>
    public class MatchTests
    {
        [Fact]
        public async Task WholeMatch_TwoStandInBots_EndWithAWinnerAndClosedSockets()
        {
            using (Match match = new Match(30, 0))
            {
                Task<bool> first = match.Connect(() => cStandInBot.Play("127.0.0.1", match.Port, "first"));
                Task<bool> second = match.Connect(() => cStandInBot.Play("127.0.0.1", match.Port, "second"));
                string log = match.Finish();

                // The bots mirror each other, so the turn limit decides: a state for each of turns
                // 0 to 30, the final state, then W.
                string[] parts = log.Split(new[] { "go\n" }, StringSplitOptions.None);
                Assert.Equal(33, parts.Length);
                foreach (string state in parts.Take(parts.Length - 1))
                    Assert.NotEmpty(new cPlanetWars(state).Planets());
                int winner = int.Parse(parts.Last().Substring("W ".Length));
                Assert.Equal(winner == 1, await first);
                Assert.Equal(winner == 2, await second);
                Assert.All(match.Game.PlayerHandlers, player => Assert.Null(player.Client));
            }
        }

        [Fact]
        public async Task InvalidOrder_DropsThePlayer_WithAnILineAndTheLoseMessage()
        {
            using (Match match = new Match(100, 0))
            {
                Task<int> cheat = match.Connect(() => ScriptedBot.Play(match.Port, state => "1 2 1000\ngo\n"));
                Task<int> idle = match.Connect(() => ScriptedBot.Play(match.Port, state => "go\n"));
                string log = match.Finish();

                Assert.Contains("I 1 1,2,1000\n", log);
                Assert.EndsWith("W 2", log);
                Assert.Equal(IComState.CLIENT_INFO_LOSE, await cheat);
                Assert.Equal(IComState.CLIENT_INFO_WIN, await idle);

                // The same match again on the same server: game.log holds the new match alone.
                match.Again();
                cheat = match.Connect(() => ScriptedBot.Play(match.Port, state => "1 2 1000\ngo\n"));
                idle = match.Connect(() => ScriptedBot.Play(match.Port, state => "go\n"));
                Assert.Equal(log, match.Finish());
            }
        }

        [Fact]
        public async Task SilentBot_IsDroppedAfter45UnansweredStates_WithATLine()
        {
            using (Match match = new Match(100, -1))
            {
                Task<int> silent = match.Connect(() => ScriptedBot.Play(match.Port, state => null));
                Task<int> idle = match.Connect(() => ScriptedBot.Play(match.Port, state => "go\n"));
                string log = match.Finish();

                Assert.Contains("T 1\n", log);
                Assert.DoesNotContain("T 2", log);
                Assert.EndsWith("W 2", log);
                Assert.True(log.Split(new[] { "go\n" }, StringSplitOptions.None).Length > 45);
                // Map -1 plays one of the shipped maps, picked at random.
                string map = log.Substring(0, log.IndexOf("go\n"));
                Assert.Contains(Enumerable.Range(1, 99), n => File.ReadAllText("Map/map" + n + ".txt") == map);
                Assert.Equal(IComState.CLIENT_INFO_LOSE, await silent);
                Assert.Equal(IComState.CLIENT_INFO_WIN, await idle);
            }
        }

        [Fact]
        public async Task BrokenConnection_DropsThePlayer_WithACLine()
        {
            using (Match match = new Match(100, 0))
            {
                Task<int> broken = match.Connect(() => ScriptedBot.Play(match.Port, state => { throw new IOException(); }));
                Task<int> idle = match.Connect(() => ScriptedBot.Play(match.Port, state => "go\n"));
                string log = match.Finish();

                Assert.Contains("C 1\n", log);
                Assert.EndsWith("W 2", log);
                Assert.Equal(IComState.CLIENT_INFO_WIN, await idle);
            }
        }

        [Fact]
        public void MissingMap_EndsTheMatch_AndClosesThePlayers()
        {
            using (Match match = new Match(100, 1000))
            {
                match.Connect(() => ScriptedBot.Play(match.Port, state => "go\n"));
                match.Connect(() => ScriptedBot.Play(match.Port, state => "go\n"));

                // The match stops when it loads the map, so it writes no game.log.
                Assert.Throws<FileNotFoundException>(() => match.Finish());
                Assert.All(match.Game.PlayerHandlers, player => Assert.Null(player.Client));
            }
        }

        [Fact]
        public void ReceiveLoop_EndsWhenEitherSideClosesTheConnection()
        {
            cGame game = new cGame();
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                game.s_planetWar = new cPlanetWars("");
                foreach (bool botCloses in new[] { true, false })
                {
                    using (TcpClient bot = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
                    {
                        cActor player = new cActor(listener.AcceptSocket(), game);
                        Task loop = Task.Factory.StartNew(player.RecieveMgs, TaskCreationOptions.LongRunning);
                        Thread.Sleep(200);
                        if (botCloses)
                            bot.Close();
                        else
                            player.Close();
                        Assert.True(loop.Wait(5000));
                    }
                }
            }
            finally
            {
                listener.Stop();
                game.getMyLog().Dispose();
            }
        }

        /// <summary>
        /// A cGame on the loopback address and a free port, playing matches at the highest speed.
        /// </summary>
        private class Match : cGame, IDisposable
        {
            private Thread m_Thread;

            public Match(int turns, int map) : base(IPAddress.Loopback, 0)
            {
                // Each match leaves its players' receive loops running on pool threads.
                ThreadPool.SetMinThreads(64, 64);
                IServerDef.FPS = 15;
                maxTurns = turns;
                mapID = map;
                File.Delete("game.log");
                Start();
                Port = ((IPEndPoint)LocalEndpoint).Port;
                Again();
            }

            /// <summary>
            /// Starts a match, once the last one has ended, and waits until it accepts players.
            /// </summary>
            public void Again()
            {
                m_Thread = new Thread(() => GameStart(2));
                m_Thread.Start();
                Assert.True(SpinWait.SpinUntil(() => PlayerHandlers != null && CurrConnectedPlayer == 0, 10000));
            }

            public int Port { get; private set; }

            public cGame Game { get { return this; } }

            /// <summary>
            /// Starts a bot and waits until the server has accepted it, so bots become players in
            /// the order in which they are connected.
            /// </summary>
            public Task<T> Connect<T>(Func<T> bot)
            {
                int connected = CurrConnectedPlayer;
                Task<T> task = Task.Factory.StartNew(bot, TaskCreationOptions.LongRunning);
                Assert.True(SpinWait.SpinUntil(() => CurrConnectedPlayer > connected, 10000));
                return task;
            }

            /// <summary>
            /// Waits for the match to end and returns game.log.
            /// </summary>
            public string Finish()
            {
                Assert.True(m_Thread.Join(60000));
                return File.ReadAllText("game.log");
            }

            public void Dispose()
            {
                Stop();
                getMyLog().Dispose();
                IServerDef.FPS = 1;
            }
        }
    }

    /// <summary>
    /// A bot of the tests' own: it registers, answers the begin message, and answers each state
    /// with what its script returns (nothing for null). A script that throws resets the
    /// connection. It returns the value of the end message: 1 lost, 2 won.
    /// </summary>
    internal static class ScriptedBot
    {
        public static int Play(int port, Func<string, string> script)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    int code = ToInt(Read(stream, 4));
                    byte[] payload = Read(stream, code <= IComState.CLIENT_REGISTER ? 2044 : ToInt(Read(stream, 4)));
                    string reply = null;
                    if (code == IComState.CLIENT_END_PLAY)
                        return ToInt(payload);
                    if (code == IComState.CLIENT_REGISTER)
                        reply = "scripted";
                    else if (code == IComState.CLIENT_BEGIN_PLAY)
                        reply = "";
                    else if (code == IComState.CLIENT_PLAYING)
                    {
                        try
                        {
                            reply = script(Encoding.ASCII.GetString(payload));
                        }
                        catch (IOException)
                        {
                            client.Client.LingerState = new LingerOption(true, 0);
                            client.Client.Close();
                            return 0;
                        }
                    }
                    if (reply != null)
                    {
                        byte[] message = new byte[8 + reply.Length];
                        cBufferManager.SetCode(ref message, code);
                        cBufferManager.SetParam(ref message, Encoding.ASCII.GetBytes(reply));
                        stream.Write(message, 0, message.Length);
                    }
                }
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        private static int ToInt(byte[] bytes)
        {
            return cBufferManager.GetCode(bytes);
        }
    }
}
