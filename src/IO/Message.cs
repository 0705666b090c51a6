/*
 * Two enumerations name the stages of a game and of a player in it; both start numbering at 1.
 */
using System;

namespace PWCore.IO {
    public enum IGameState {
        None = 1,
        Register,
        Begin,
        Playing,
        Exception,
        End,
        EndGame,
    }
    
    public enum IPlayerState {
        Connect = 1,
        Register,
        BeginGame,
        PlayGame,
        WinGame,
        LoseGame,
        End,
        Out
    }
}
