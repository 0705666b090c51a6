/*
 * Runs networked matches as a TCP listener. Each GameStart accepts the configured number of
 * clients and gives each one a BackgroundWorker that runs its receive loop. It then drives a state
 * machine through None, Register, Begin, Playing, End and EndGame, exchanging messages with every
 * cActor on each pass and advancing the cPlanetWars model on a stopwatch schedule. Slots are
 * 0-based in PlayerHandlers but 1-based in the model, so slot i is model player i+1. The listener
 * must be started before GameStart, because accepting blocks on it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using PWCore.Model;

namespace PWCore.IO
{
	public class cGame : TcpListener
    {
        #region Event, Handler & Delegate

        // Define the event handlers. 
        public event PlayerConnectedHandler PlayerConnected;

        /// <summary>
        /// One handler per accepted client, indexed by slot; PlayerInit builds a new array for each
        /// match.
        /// </summary>
        public cActor[] m_playerHandlers;
        /// <summary>
        /// Number of slots filled so far; it counts up while accepting and is read back as the
        /// connected count.
        /// </summary>
        public int m_iCurrentPlayer;
        /// <summary>
        /// Current step of the GameUpdate state machine; GameStart sets it to Exception when it
        /// catches.
        /// </summary>
        public IGameState m_iState;
        public bool m_isRunning;
        /// <summary>
        /// Model of the running match, replaced in the Begin state, so it is null until the first
        /// match gets that far.
        /// </summary>
        public cPlanetWars s_planetWar;
        /// <summary>
        /// Workers that each run one client's receive loop, indexed by slot.
        /// </summary>
        public BackgroundWorker[] m_bgWorkerHandelClients;
        /// <summary>
        /// Turn number at which Playing forces a result by comparing total power.
        /// </summary>
        public int maxTurns {get;set;}
        /// <summary>
        /// Map file number; -1 makes LoadMapFile pick a random map.
        /// </summary>
        public int mapID { get; set; }
        #endregion

        #region Init
        public cLog getMyLog() {
        	return myLog;
        }
        
        public int CurrConnectedPlayer
        {
            get { return m_iCurrentPlayer; }
        }

        public cActor[] PlayerHandlers
        {
            get { return m_playerHandlers; }
        }

        public IGameState GameState
        {
            get { return m_iState; }
        }
        // Define the delegate type.
        public delegate void PlayerConnectedHandler(int player);

		/// <summary>
		/// Listens on the address and port set in IServerDef.
		/// </summary>
		public cGame() : this(IServerDef.ADDRESS, IServerDef.PORT_NUMBER) {			
		}
        /// <summary>
        /// Shared with the view, which copies its text into the log window.
        /// </summary>
        public cLog myLog = new cLog();
		/// <summary>
		/// GameUpdate starts this stopwatch and nothing here resets it, so each nextUpdateTime is
		/// compared against one running clock across every match this listener plays.
		/// </summary>
		protected cGame(IPAddress ipAddress, int port):
			
			base(ipAddress, port)
		{
			stopWatch = new Stopwatch();
		}
		#endregion
		
		public void GameInit()
		{
        
		}
		
		public void GameStart(int numPlayers)
		{			
			// Any exception from accepting players or playing ends this match and is logged; the
			// players are closed however the match ends, and the caller's loop then starts the
			// next one.
			try
			{
                IServerDef.NUMBER_PLAYERS_IN_ONE_GAME = numPlayers;
				PlayerInit();
				GameUpdate();
			}
			catch(Exception e)
			{				
				m_iState = IGameState.Exception;
				myLog.WriteLine("The match stopped: " + e.Message);
			}
			finally
			{
				PlayerDestroy();
			}
		}

        public Stopwatch stopWatch;
        /// <summary>
        /// Stopwatch time, in milliseconds, at which the next game step is due.
        /// </summary>
        public long nextUpdateTime;
        public int currentSet;
        public List<int> scoreList;
        /// <summary>
        /// Game text of the current match; GameUpdate clears it and WriteGameLog saves it.
        /// </summary>
        public string gameLog;

        #region Game Logging
        /// <summary>
        /// Appends to gameLog; when save is true, the whole accumulated text overwrites ./game.log,
        /// so the file holds only the current match.
        /// </summary>
        public void WriteGameLog(string s, bool save)
        {
            this.gameLog += s;
            if (save)
            {
                File.WriteAllText("./game.log", gameLog);
            }
        }
        /// <summary>
        /// Joins the two strings directly, so ROOTPATH must end in a separator unless path starts
        /// with one.
        /// </summary>
        public string GetServerPath(string path) {
            return IServerDef.ROOTPATH + path;
        }

        #endregion
        /// <summary>
        /// Frame text for live viewing, each frame ending in go and a newline; cGame_ProcessLog
        /// trims it.
        /// </summary>
        public string liveLog;
		/// <summary>
		/// Blocks until the configured number of clients have connected. The slot only advances
		/// when its socket reports connected; otherwise the next accept overwrites that slot. The
		/// slot number passed to RunWorkerAsync is boxed by value, so the later increment does not
		/// change which handler that worker serves.
		/// </summary>
		private void PlayerInit()
		{
			m_bgWorkerHandelClients = new BackgroundWorker[IServerDef.NUMBER_PLAYERS_IN_ONE_GAME];
			m_playerHandlers = new cActor[IServerDef.NUMBER_PLAYERS_IN_ONE_GAME];
			m_iCurrentPlayer = 0;
            string port = ((IPEndPoint)this.LocalEndpoint).Port.ToString();
            myLog.WriteLine("Port : " + port);
            
			while(m_iCurrentPlayer < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME)
			{
			    m_playerHandlers[m_iCurrentPlayer]= acceptClientHandler();
                // Logged on every accept, including accepts that do not fill a slot.
                myLog.Connected(m_iCurrentPlayer);
			    if (m_playerHandlers[m_iCurrentPlayer].Connected)
			    {						
                    OnPlayerConnected(m_iCurrentPlayer); 						
					m_bgWorkerHandelClients[m_iCurrentPlayer] = new BackgroundWorker();
					m_bgWorkerHandelClients[m_iCurrentPlayer].DoWork += new DoWorkEventHandler(cGame_DoWork);
					m_bgWorkerHandelClients[m_iCurrentPlayer].RunWorkerAsync(m_iCurrentPlayer);
					m_iCurrentPlayer++;                        
				}
			}
		}
		
		//kill all sockets after one game is ended; a slot is empty when accepting stopped early
		private void PlayerDestroy(){
		
			// Loops over the configured count rather than m_iCurrentPlayer, so the null check
			// covers slots that were never filled.
			for(int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; ++i)
			{
                if (PlayerHandlers[i] != null && PlayerHandlers[i].Connected)
                {
                    PlayerHandlers[i].Close();
                }
			}
		}
		
		/// <summary>
		/// AcceptTcpClient blocks until a client arrives; its socket is wrapped in a cActor that is
		/// given this game.
		/// </summary>
		private cActor acceptClientHandler()
		{					
            Socket handler = AcceptTcpClient().Client;
            cActor newClient = new cActor(handler, this);
										
			return newClient;

		}

        /// <summary>
        /// Subscribed in the None state. Once a client's request count passes
        /// CLIENT_TIME_OUT_COUNT, that client loses: T and its 1-based id go to both logs, the
        /// model drops it, and its state becomes LoseGame. Index is used as the slot, so slot 0 is
        /// logged as T 1.
        /// </summary>
        void cActor_ClientRequestSendMsg(object sender, cActor.ClientRequestEventArgs e)
        {
            if (e.CountNumberRequest > IServerDef.CLIENT_TIME_OUT_COUNT)
            {
                int playerID = (sender as cActor).Index;
                myLog.WriteMessage("Player " + playerID + " is time out");
                WriteGameLog("T " + (playerID + 1) + "\n", false);
                liveLog += "T " + (playerID + 1) + "\n";
                s_planetWar.DropPlayer(playerID + 1);
                PlayerHandlers[playerID].PlayerState = IPlayerState.LoseGame;
            }
        }

        #region game core

        /// <summary>
        /// Random.Next(1, 100) excludes 100, so a random pick is map1 to map99. A missing file
        /// throws, and GameStart catches and logs the exception.
        /// </summary>
        private string LoadMapFile()
        {
            Random r = new Random();
            int idx = mapID;
            if (mapID == -1)
            {
                idx = r.Next(1, 100);
            }
            string filename = "./Map/map" + idx + ".txt";
            StreamReader sr = new StreamReader(filename);
            string result = sr.ReadToEnd();
            sr.Close();
            return result;
        }

        /// <summary>
        /// Loops until EndGame clears m_isRunning or the zero-winner branch returns. Each pass runs
        /// the step for the current state, and that step sets the next state. Every cActor call is
        /// passed that actor's own CurrentBufferMgs.
        /// </summary>
        private void GameUpdate()
        {
            this.m_iState = IGameState.None;
            stopWatch.Start();
            byte[] Buffer;
            int result = 0;
            int winnerID = 0;
            this.currentSet = 0;
            this.gameLog = "";
            this.scoreList = new List<int>(2);
            scoreList.Add(0);
            scoreList.Add(0);
            m_isRunning = true;
            while (true)
            {
                if (!m_isRunning)
                    break;
                switch (m_iState)
                {
                    case IGameState.Register:
                        {
                            myLog.WriteLine("Register");
                            // Stays true only if every slot already has a name; any unnamed slot
                            // is asked again on the next pass, two seconds later.
                            bool isFinishRegister = true;
                            for (int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; i++)
                            {
                                if (string.IsNullOrEmpty(PlayerHandlers[i].PlayerName))
                                {
                                    Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                    PlayerHandlers[i].CommunicateRegister(Buffer);
                                    isFinishRegister = false;
                                }
                            }
                            if (isFinishRegister)
                                m_iState = IGameState.Begin;                            
                            Thread.Sleep(2000);
                            break;
                        }
                    case IGameState.EndGame:
                        {
                            // A winner id of 0 cannot index a slot, so the match ends here. An E
                            // frame is added to liveLog, liveLog is trimmed, and the return lets
                            // GameStart close the players.
                            if (result == 0)
                            {
                                myLog.WriteLine("ERROR!! Winner is 0");
                                myLog.WriteLine("Trying to restart the battle");
                                liveLog += "E";
                                this.liveLog += "go\n";
                                cGame_ProcessLog();
                                return;
                                

                            }
                            // result is 1-based, so the winning slot is result - 1.
                            myLog.WriteLine("Player " + PlayerHandlers[result - 1].PlayerName + " Win!");
                            WriteGameLog(this.s_planetWar.PWToString() + "go\n", false);
                            // This is the only saving write, so game.log is written once per
                            // decided match, with the final state followed by the winner.
                            WriteGameLog("W " + (result), true);
                            m_isRunning = false;
                            break;
                        }
                    case IGameState.Exception:
                        break;

                    case IGameState.Playing:
                        {
                            // A game step runs once the stopwatch reaches nextUpdateTime. Passes
                            // in between only exchange messages with the clients, with the flag
                            // false and no time step.
                            if (stopWatch.ElapsedMilliseconds >= nextUpdateTime)
                            {
                                WriteGameLog(this.s_planetWar.PWToString() + "go\n", false);
                                // At the turn limit, the side with less total power is dropped. A
                                // tie makes p1 > p2 false, so p1 = 40 and p2 = 40 drops player 1.
                                if (this.s_planetWar.NumTurns == maxTurns)
                                {
                                    this.myLog.WriteLine("Max turn reached!!");
                                    int p1 = this.s_planetWar.TotalPower(1);
                                    int p2 = this.s_planetWar.TotalPower(2);
                                    this.myLog.WriteLine("1: " + p1);
                                    this.myLog.WriteLine("2: " + p2);
                                    if (p1 > p2)
                                    {
                                        this.myLog.WriteLine("Drop player 2");
                                        this.s_planetWar.DropPlayer(2);
                                    }
                                    else
                                    {
                                        this.myLog.WriteLine("Drop player 1");
                                        this.s_planetWar.DropPlayer(1);
                                    }
                                 
                                }
                                   
                                // -1 means there is no winner yet: the model advances one turn and
                                // the new state goes to each live player. Each newly dead player
                                // gets one final message and is marked LoseGame, which stops
                                // further sends to it.
                                if (s_planetWar.Winner() == -1)
                                {
                                    s_planetWar.DoTimeStep();
                                    for (int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; i++)
                                    {
                                        if (s_planetWar.IsAlive(i + 1))
                                        {
                                            Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                            PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, true);
                                        }
                                        else
                                        {
                                            if (PlayerHandlers[i].PlayerState != IPlayerState.LoseGame)
                                            {
                                                myLog.WriteLine("Player " + i + " is no longer alive.");
                                                PlayerHandlers[i].PlayerState = IPlayerState.LoseGame;
                                                Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                                PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, true);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The winning slot gets WinGame and every other slot gets
                                    // LoseGame, each sent the state with the flag false; End then
                                    // copies winnerID into result.
                                    winnerID = s_planetWar.Winner();
                                    for (int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; i++)
                                    {
                                        
                                        if (i == winnerID - 1)
                                        {
                                            PlayerHandlers[i].PlayerState = IPlayerState.WinGame;                                            
                                            Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                            PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, false);
                                        }
                                        else
                                        {
                                            PlayerHandlers[i].PlayerState = IPlayerState.LoseGame;
                                            Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                            PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, false);
                                        }
                                    }
                                    m_iState = IGameState.End;
                                }

                                // Integer arithmetic with the product taken before dividing:
                                // GAME_INTERVAL 1 and FPS 4 put the next step 1000 * 1 / 4 = 250
                                // ms later.
                                nextUpdateTime = stopWatch.ElapsedMilliseconds + 1000 * IServerDef.GAME_INTERVAL / (IServerDef.FPS);
                            }
                            else
                            {
                                // Same checks as above but without DoTimeStep, so the model only
                                // advances on a scheduled step.
                                if (s_planetWar.Winner() == -1)
                                {
                                    for (int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; i++)
                                    {
                                        if (s_planetWar.IsAlive(i + 1))
                                        {
                                            Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                            PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, false);
                                        }
                                        else
                                        {
                                            if (PlayerHandlers[i].PlayerState != IPlayerState.LoseGame)
                                            {
                                                myLog.WriteLine("Player " + i + " is no longer alive.");
                                                PlayerHandlers[i].PlayerState = IPlayerState.LoseGame;
                                                Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                                PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, false);
                                            }
                                        }
                                    }                                    
                                }
                                else
                                {
                                    winnerID = s_planetWar.Winner();
                                    for (int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; i++)
                                    {

                                        if (i == winnerID - 1)
                                        {
                                            PlayerHandlers[i].PlayerState = IPlayerState.WinGame;
                                            Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                            PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, false);
                                        }
                                        else
                                        {
                                            PlayerHandlers[i].PlayerState = IPlayerState.LoseGame;
                                            Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                            PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, false);
                                        }
                                    }
                                    m_iState = IGameState.End;
                                }
                            }
                            break;
                        }

                    case IGameState.Begin:
                        {
                            myLog.WriteLine("Begin");
                            for (int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; i++)
                                PlayerHandlers[i].PlayerState = IPlayerState.BeginGame;
                            // The state changes before the map loads; if loading throws, the
                            // exception leaves GameUpdate and GameStart ends the match.
                            m_iState = IGameState.Playing;
                            s_planetWar = new cPlanetWars(LoadMapFile());
                            s_planetWar.UpdateNumPlayers(IServerDef.NUMBER_PLAYERS_IN_ONE_GAME);
                            for (int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; i++)
                            {
                                Buffer = PlayerHandlers[i].CurrentBufferMgs;
                                PlayerHandlers[i].CommunicatePlaying(Buffer, s_planetWar, true);	
                            }
                            Thread.Sleep(2000);
                            break;
                        }

                    case IGameState.End:
                        {
                          
                            result = winnerID;
                            m_iState = IGameState.EndGame;
                            break;
                        }

                    case IGameState.None:
                        {

                            // Each handler is sent the begin message and then subscribed to the
                            // timeout check, so request counts from here on can drop a player.
                            for (int i = 0; i < IServerDef.NUMBER_PLAYERS_IN_ONE_GAME; i++)
                            {
                                PlayerHandlers[i].CommunicateBegin();
                                PlayerHandlers[i].Requested += new cActor.RequestHandler(cActor_ClientRequestSendMsg);
                            }

                            m_iState = IGameState.Register;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Splits liveLog at each go-and-newline ending, discards the first segment and any blank
        /// ones, and rejoins the rest, each with its ending restored. Example: Xgo\nYgo\nEgo\n
        /// splits into X, Y, E and an empty tail, and becomes Ygo\nEgo\n.
        /// </summary>
        public void cGame_ProcessLog() {

            string[] ss = System.Text.RegularExpressions.Regex.Split(this.liveLog, "go\n");
            this.liveLog = "";
            for (int i = 1; i < ss.Length; i++) {
                if (ss[i].Trim().Length != 0) {
                    this.liveLog += ss[i];
                    this.liveLog += "go\n";
                }
                
            }
        }

        /// <summary>
        /// Passes a client's order text to the model, so it needs s_planetWar, which is set only
        /// once a match reaches Begin.
        /// </summary>
        public int cGame_IssueOrders(int ownerID, string s) {
            return this.s_planetWar.IssueOrder(ownerID, s);
        }
        #endregion
        private void cGame_DoWork(object sender, DoWorkEventArgs e)
        {
            CallClientHandlerRun(e.Argument);
        }
        /// <summary>
        /// Declared with new, so only calls through a cGame reference reach it. Stopping the
        /// listener makes a blocked AcceptTcpClient throw, and GameStart then catches that
        /// exception.
        /// </summary>
        public new void Stop()
        {
            base.Stop();

        }
        /// <summary>
        /// Runs on the worker thread; current is the boxed slot index from PlayerInit.
        /// </summary>
        private void CallClientHandlerRun(object current)
        {
            PlayerHandlers[(int)current].RecieveMgs();
        }

        /// <summary>
        /// Raises PlayerConnected with the slot number when a handler is subscribed.
        /// </summary>
        protected void OnPlayerConnected(int player)
        {
        	if (PlayerConnected != null)
        		PlayerConnected(player);
        }
    }
}
