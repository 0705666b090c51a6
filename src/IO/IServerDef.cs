/*
 * Holds the server's shared settings: it listens on every local address at port 8080, and it
 * defines the player slot indices and a frame rate that can change at run time.
 */
using System.Net;
using System.Net.Sockets;

namespace PWCore.IO
{
    public class IServerDef
    {
        public const int PORT_NUMBER = 8080;

        public const int CLIENT_TIME_OUT_COUNT = 45;

        public const int PLAYER1ST = 0;
        public const int PLAYER2ND = 1;
        public const int NUM_SET = 1;
        public const int NUM_TURN_CACHE = 3;
        public static int NUM_ASYNC_SERVER = 1;

        public static readonly IPAddress ADDRESS = IPAddress.Any;
        public static int NUMBER_PLAYERS_IN_ONE_GAME = 2;

        public static int GAME_INTERVAL = 1;

        public static int FPS = 1;

        public static int FPS_VIEW = 10;

        public const string ROOTPATH = "c:\\xampp\\htdocs\\PWPHP\\public\\";
        /// <summary>
        /// AddFPS and DecFPS keep FPS between 1 and 15, so each call is a no-op at its limit.
        /// </summary>
        public static void AddFPS()
        {
            if (FPS < 15)
                FPS++;
        }

        public static void DecFPS()
        {
            if (FPS > 1)
                FPS--;
        }
    }
}
