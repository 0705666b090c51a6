/*
 * Serves one networked player per cActor, a TcpClient around an accepted socket. RecieveMgs, on
 * its own thread, queues raw receive buffers, and the game side takes them one at a time through
 * CurrentBufferMgs. It passes each one to CommunicateRegister or CommunicatePlaying, which read
 * the reply and decide what to send back. Messages in both directions use the layout that
 * cBufferManager writes and reads. The message queue is the state the two threads share, and an
 * empty queue is taken to mean that the client owes a reply. Progress is reported through the
 * Registered, StateChanged and Requested events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using PWCore.Model;
using System.Timers;

namespace PWCore.IO
{
    /// <summary>
    /// Index copies gameInstance.CurrConnectedPlayer at construction and is zero-based. Logs,
    /// orders and PWToBytes use Index + 1, so Index 0 appears as player 1.
    /// </summary>
    public class cActor : TcpClient
    {
        #region Fields
        public const int BUFFER_RECEIVE_MAX = 2048;        
        internal int iCurrentIndexName = 0;
        public cGame gameInstance;        
        
        private string m_sPlayerName;
        private IPlayerState m_iPlayerState;
        /// <summary>
        /// Filled by the receive thread and drained through CurrentBufferMgs. The Communicate
        /// methods check that it is empty before they send another request.
        /// </summary>
        private Queue<byte[]> m_QueueMgsList;
        /// <summary>
        /// Counts the CLIENT_PLAYING requests sent since the last reply containing "go". It is
        /// reported through Requested after each send.
        /// </summary>
        private int m_iRequestSent = 0;
        /// <summary>
        /// Reused for every send. SetParam replaces it with an array of 8 + payload bytes, so after
        /// the first SendToClient it is no longer 2048 bytes long. CommunicateBegin and
        /// CommunicateRegister overwrite only its first four bytes and send the rest as it stands.
        /// </summary>
        byte[] bufferSend;

        private byte[] m_arrByteName;        
        #endregion

        #region Properties

        public int Index { get; private set; }
        public string PlayerName
        {
            get { return m_sPlayerName; }
            set { m_sPlayerName = value; }
        }

        

        /// <summary>
        /// Each read dequeues a message, so reading this property twice consumes two messages. With
        /// an empty queue it returns a fresh zeroed buffer, whose code is 0 and so matches no
        /// IComState code. The receive loop fills the queue from its own thread, so both lock it.
        /// </summary>
        public byte[] CurrentBufferMgs
        {
            get
            {
                lock (m_QueueMgsList)
                {
                    if (m_QueueMgsList.Count > 0)
                        return m_QueueMgsList.Dequeue();
                }
                return new byte[BUFFER_RECEIVE_MAX];
            }
        }

        internal IPlayerState PlayerState
        {
            get { return m_iPlayerState; }
            set { m_iPlayerState = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Setting Active marks the TcpClient as connected around the socket it was handed. The
        /// queue exists before any receive loop can use this instance.
        /// </summary>
        internal cActor(Socket client, cGame gameInstance)
            : base()
        {
            this.gameInstance = gameInstance;                        
            this.Client = client;
            this.Active = true;
            this.Index = this.gameInstance.CurrConnectedPlayer;            
            m_QueueMgsList = new Queue<byte[]>();
            m_arrByteName = new byte[32];


            #region Send mgs to net game
            bufferSend = new byte[BUFFER_RECEIVE_MAX];
            #endregion
        }
        #endregion

        #region Methods
        /// <summary>
        /// Poll with a zero timeout is true both when data is waiting and when the peer has closed.
        /// A 1-byte Peek tells these apart: it returns 0 only on an orderly close, and it leaves
        /// the waiting byte for RecieveMgs.
        /// </summary>
        public bool IsAvailable()
        {    
            if (Client.Poll(0, SelectMode.SelectRead))
            {
                byte[] buff = new byte[1];
                if (Client.Receive(buff, SocketFlags.Peek) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This loop runs until the connection is closed and should be on its own thread. Each
        /// Receive fills one whole 2048-byte buffer and queues it. The loop assumes that one message
        /// arrives per Receive, and it does not put split or merged TCP segments back together.
        /// </summary>
        public void RecieveMgs()
        {
            while (true)
            {
                byte[] buffer = new byte[BUFFER_RECEIVE_MAX];
                try
                {
                    if (Client != null && Client.Connected)
                    {
                        // 0 bytes means that the client has closed its end.
                        if (Client.Receive(buffer) == 0)
                            break;
                        lock (m_QueueMgsList)
                            m_QueueMgsList.Enqueue(buffer);
                    }
                    else
                        break;
                }
                catch (Exception e)
                {
                    // Once the match has ended or stopped on an error, the server closes the
                    // players itself (PlayerDestroy), and the loop ends.
                    if (gameInstance.GameState == IGameState.EndGame || gameInstance.GameState == IGameState.Exception)
                        break;
                    // On a receive error the player is dropped and logged as crashed with "C
                    // <player>". The socket is then no longer connected, so the next pass ends
                    // the loop.
                    gameInstance.getMyLog().Errors(Index, e.Message);
                    gameInstance.getMyLog().WriteLine("Player " + Index + " crashed");
                    gameInstance.WriteGameLog("C " + (Index + 1) + "\n", false);
                    gameInstance.liveLog += "C " + (Index + 1) + "\n";
                    gameInstance.s_planetWar.DropPlayer(this.Index + 1);
                 }
                // Also pauses after a caught exception, so the loop does not spin on a failing
                // socket.
                Thread.Sleep(50);
            }   
            
        }
        #region Handle Network
        /// <summary>
        /// The Send result is not checked, so this returns true either way.
        /// </summary>
        public bool CommunicateBegin()
        {
            // server send mgs CODE_BEGIN = 1 to client
            
            cBufferManager.SetCode(ref bufferSend, IComState.CLIENT_NONE);
            Send(bufferSend);

            //Log
            gameInstance.getMyLog().MsgSendCommunicateBegin(Index);
            return true;
        }

        /// <summary>
        /// Returns false only when this buffer is not a registration reply and more received
        /// messages are still queued. Otherwise it returns true, whether it handled the reply or
        /// sent a new request.
        /// </summary>
        public bool CommunicateRegister(byte[] buffer)
        {
            // server recieve name from client

            if (cBufferManager.GetCode(buffer) == IComState.CLIENT_REGISTER)
            {                
                //send GameSate Changed to external
                PlayerStateChangedEventArgs e = new PlayerStateChangedEventArgs(gameInstance.GameState, null);
                // Raised with a null SubState, before the name is read.
                OnPlayerStateChanged(this, e);

                
                PlayerName = cBufferManager.GetParam(buffer);

                //send external mgs registered
                PlayerRegisterEventArgs args = new PlayerRegisterEventArgs(Index, PlayerName);
                OnRegisted(this, args);
                

                return true;
            }

            // Prevent server flood client when the client hasnt respond yet
            if (m_QueueMgsList.Count > 0)
                return false;

            // server send mgs CODE_INFO = 2 to client
            cBufferManager.SetCode(ref bufferSend, IComState.CLIENT_REGISTER);
            Send(bufferSend);

            return true;
        }

        /// <summary>
        /// Moves this player's state machine one step using one received buffer. It returns false
        /// only from BeginGame when the buffer is not the CLIENT_BEGIN_PLAY acknowledgement;
        /// LoseGame and WinGame still return true. sendData gates only the CLIENT_PLAYING request.
        /// </summary>
        public bool CommunicatePlaying(byte[] buffer, cPlanetWars planetWar, bool sendData)
        {
            bool isAlive = true;

            switch (m_iPlayerState)
            {
                case IPlayerState.BeginGame: // server who wait client send mgs "CODE_BEGIN_PLAY" to server

                    if (cBufferManager.GetCode(buffer) == IComState.CLIENT_BEGIN_PLAY)
                    {
                        gameInstance.getMyLog().PlayingBegin(Index);

                        // reset request
                        m_iRequestSent = 0;

                        m_iPlayerState = IPlayerState.PlayGame;
                    }
                    else
                    {
                        // The map is resent only when no other reply is waiting in the queue.
                        if (m_QueueMgsList.Count == 0)
                            SendToClient(IComState.CLIENT_BEGIN_PLAY, planetWar);

                        isAlive = false;
                    }

                    // Raised on every BeginGame call, whether or not the state moved.
                    PlayerStateChangedEventArgs playStartArgs = new PlayerStateChangedEventArgs(gameInstance.GameState, m_iPlayerState);
                    OnPlayerStateChanged(this, playStartArgs);

                    break;
                case IPlayerState.PlayGame: // Play normal

                    ClientRequestEventArgs rqArgs;
                    // Only send to client when no response
                    if (m_QueueMgsList.Count == 0)
                    {
                        if (sendData)
                        {
                            SendToClient(IComState.CLIENT_PLAYING, planetWar);

                            // count request Planetwar
                            m_iRequestSent += 1;
                            rqArgs = new ClientRequestEventArgs(m_iRequestSent);
                            OnRequested(this, rqArgs);
                        }
                    }

                    if (cBufferManager.GetCode(buffer) == IComState.CLIENT_PLAYING)
                    {
                        // Response Planetwar
                        string mgs = cBufferManager.GetParam(buffer);

                        // Any reply containing "go", including a bare "go\n", clears the request
                        // count.
                        if (mgs.IndexOf("go") != -1)
                            m_iRequestSent = 0;
                        // Only the text before the first "go" is issued as orders, for player
                        // Index + 1. A reply of exactly "go" with no newline is not excluded, so
                        // an empty order string is passed on.
                        if (mgs.IndexOf("go") != -1 && !mgs.Equals("go\n"))
                        {
                            mgs = mgs.Substring(0, mgs.IndexOf("go"));
                            int invalidOrder = gameInstance.cGame_IssueOrders(Index + 1, mgs);
                            // A result other than -1 indexes the order lines. For "1 2 5\n3 4
                            // 2\ngo\n", mgs becomes "1 2 5\n3 4 2\n" and splits into "1 2 5", "3 4
                            // 2" and "". A result of 1 for Index 0 then writes "I 1 3,4,2" to both
                            // logs.
                            if (invalidOrder != -1)
                            {   
                                string[] orders = mgs.Split('\n');
                                
                                gameInstance.getMyLog().WriteLine("Dropping player :" + Index);
                                gameInstance.getMyLog().WriteLine("Player " + Index
                                    + " issue an order from planet he does not own :");
                                gameInstance.getMyLog().WriteLine(orders[invalidOrder]);

                                gameInstance.WriteGameLog("I " + (Index + 1) + " " + orders[invalidOrder].Replace(' ', ',') + "\n", false);
                                gameInstance.liveLog += "I " + (Index + 1) + " " + orders[invalidOrder].Replace(' ', ',') + "\n";

                                SendToClient(IComState.CLIENT_END_PLAY, IComState.CLIENT_INFO_LOSE);
                                m_iPlayerState = IPlayerState.LoseGame;
                            }
                        }
                    }

                    PlayerStateChangedEventArgs stateArgs = new PlayerStateChangedEventArgs(gameInstance.GameState, m_iPlayerState);
                    OnPlayerStateChanged(this, stateArgs);
                    break;
                // LoseGame and WinGame resend the end message and log again on every call that
                // reaches them, and raise no StateChanged.
                case IPlayerState.LoseGame:
                    SendToClient(IComState.CLIENT_END_PLAY, IComState.CLIENT_INFO_LOSE);

                    gameInstance.getMyLog().WriteMessage("Player " + Index + " lose the game");
                    break;
                case IPlayerState.WinGame:
                    SendToClient(IComState.CLIENT_END_PLAY, IComState.CLIENT_INFO_WIN);

                    gameInstance.getMyLog().WriteMessage("Player " + Index + " win the game");
                    break;
            }


            return isAlive;
        }

        #region Handle Buffer

        /// <summary>
        /// Sends exactly 8 + payload bytes: the code, the payload length, then the map that
        /// PWToBytes renders for player Index + 1.
        /// </summary>
        public void SendToClient(int msgCode, cPlanetWars planetWar)
        {
            cBufferManager.ResetBuffer(ref bufferSend);

            cBufferManager.SetCode(ref bufferSend, msgCode);
            cBufferManager.SetParam(ref bufferSend, planetWar.PWToBytes(Index + 1));
            Send(bufferSend);
        }

        /// <summary>
        /// Sends 12 bytes. For CLIENT_END_PLAY with CLIENT_INFO_WIN they are 00 00 00 04, 00 00 00
        /// 04, 00 00 00 02.
        /// </summary>
        public void SendToClient(int msgCode, int msgValue)
        {
            cBufferManager.ResetBuffer(ref bufferSend);

            cBufferManager.SetCode(ref bufferSend, msgCode);
            cBufferManager.SetParam(ref bufferSend, cBufferManager._convertInt2Bytes(msgValue));
            Send(bufferSend);
        }
        #endregion
        #endregion

        /// <summary>
        /// Any exception, whether from the checks or from the send, becomes false.
        /// </summary>
        public bool Send(byte[] buffer)
        {
            try
            {

                if (Client.Connected && IsAvailable())
                {
                    Client.Send(buffer);
                    return true;
                }
                else
                    return false;

            }
            catch
            {
                return false;
            }
        }

        public void Close()
        {
            base.Close();
        }
        #endregion

        #region Event

        /// <summary>
        /// All three events are raised synchronously on the thread that called the Communicate
        /// method.
        /// </summary>
        public event RegisterHandler Registered;
        public delegate void RegisterHandler(object sender, PlayerRegisterEventArgs e);

        public event StateChangedHandler StateChanged;
        public delegate void StateChangedHandler(object sender, PlayerStateChangedEventArgs e);
        public event RequestHandler Requested;
        public delegate void RequestHandler(object sender, ClientRequestEventArgs e);


        protected void OnPlayerStateChanged(object sender, PlayerStateChangedEventArgs e)
        {
            if (StateChanged != null)
            {
                StateChanged(sender, e);
            }
        }

        protected void OnRegisted(object sender, PlayerRegisterEventArgs e)
        {
            if (Registered != null)
            {
                Registered(sender, e);
            }
        }

        protected void OnRequested(object sender, ClientRequestEventArgs e)
        {
            if (Requested != null)
            {
                Requested(sender, e);
            }
        }

        public class PlayerRegisterEventArgs : EventArgs
        {
            public PlayerRegisterEventArgs(int index, string name)
            {
                Index = index;
                Name = name;
            }
            public int Index { get; private set; }
            public string Name { get; private set; }
        }

        public class ClientRequestEventArgs : EventArgs
        {
            public ClientRequestEventArgs(int number)
            {
                CountNumberRequest = number;

            }
            public int CountNumberRequest { get; private set; }
        }

        /// <summary>
        /// SubState is null after registration and holds an IPlayerState during play, so handlers
        /// must check its type.
        /// </summary>
        public class PlayerStateChangedEventArgs : EventArgs
        {
            public PlayerStateChangedEventArgs(IGameState state, object subState)
            {
                State = state;
                SubState = subState;
            }
            public IGameState State { get; private set; }
            public object SubState { get; private set; }
        }
        #endregion
    }


    /// <summary>
    /// Bytes 0 to 3 hold the code and bytes 4 to 7 the payload length, both big-endian, and the
    /// payload starts at byte 8.
    /// </summary>
    public class cBufferManager
    {
        public static void ResetBuffer(ref byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = 0;
            }
        }

        /// <summary>
        /// Writes in place and leaves the rest of the buffer unchanged, so 5 becomes 00 00 00 05.
        /// The buffer needs at least four bytes.
        /// </summary>
        public static void SetCode(ref byte[] buffer, int value)
        {
            buffer[0] = (byte)(value >> 24);
            buffer[1] = (byte)(value >> 16);
            buffer[2] = (byte)(value >> 8);
            buffer[3] = (byte)value;
        }

        public static int GetCode(byte[] buffer)
        {
            return _convertBytes2Int(buffer);
        }

        public static byte[] _convertInt2Bytes(int value)
        {
            byte[] bytes = new byte[4];
            bytes[0] = (byte)(value >> 24);
            bytes[1] = (byte)(value >> 16);
            bytes[2] = (byte)(value >> 8);
            bytes[3] = (byte)value;

            return bytes;
        }


        /// <summary>
        /// 00 00 01 02 gives 258. A first byte of 0x80 or more gives a negative int.
        /// </summary>
        public static int _convertBytes2Int(byte[] buffer)
        {
            int value = 0;
            value |= buffer[0] << 24;
            value |= buffer[1] << 16;
            value |= buffer[2] << 8;
            value |= buffer[3];
            return value;
        }

        /// <summary>
        /// Keeps only the old buffer's first four bytes and points the caller's variable at a new
        /// array of exactly 8 + data.Length bytes. A 3-byte payload gives an 11-byte message.
        /// </summary>
        public static void SetParam(ref byte[] buffer, byte[] data)
        {
            byte[] newBuffer = new byte[8 + data.Length];

            //size of data
            int size = data.Length;

            //set code
            Buffer.BlockCopy(buffer, 0, newBuffer, 0, 4);

            //set size
            Buffer.BlockCopy(_convertInt2Bytes(size), 0, newBuffer, 4, 4);

            //set data
            Buffer.BlockCopy(data, 0, newBuffer, 8, data.Length);

            //copy to old buffer
            buffer = newBuffer;
        }

        /// <summary>
        /// The length field is clamped to between 0 and buffer.Length - 8, so in a 12-byte buffer a
        /// length of 10 becomes 4. The buffer must hold at least 8 bytes, and bytes above 127
        /// decode as '?'.
        /// </summary>
        public static string GetParam(byte[] buffer)
        {
            byte[] buffSize = new byte[4];

            Buffer.BlockCopy(buffer, 4, buffSize, 0, 4);

            int size = cBufferManager._convertBytes2Int(buffSize);

            if (size < 0)
                size = 0;
            if (size > buffer.Length - 8)
                size = Math.Max(buffer.Length - 8, 0);

            byte[] data = new byte[size];

            Buffer.BlockCopy(buffer, 8, data, 0, size);

            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();

            return enc.GetString(data);
        }
    }


    /// <summary>
    /// Codes 1 to 5 go in the code field. CLIENT_INFO_LOSE and CLIENT_INFO_WIN reuse the values 1
    /// and 2, but they travel only as the payload of CLIENT_END_PLAY.
    /// </summary>
    public class IComState
    {
        public const int CLIENT_NONE = 1;
        public const int CLIENT_REGISTER = 2;
        public const int CLIENT_BEGIN_PLAY = 3;
        public const int CLIENT_END_PLAY = 4;
        public const int CLIENT_PLAYING = 5;
        public const int CLIENT_INFO_LOSE = 1;
        public const int CLIENT_INFO_WIN = 2;
    }
}
