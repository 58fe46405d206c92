using System;

namespace BraroLin.IxbeNia.GalroNix.Client.TcpAccess
{
    /// <summary>
    /// What the PC is doing with the terminal's database over the link.
    /// </summary>
    public enum TcpAccessState
    {
        StandBy,
        ReadingDB,
        WritingDB,
    }

    public class StateChangedEventArgs : EventArgs
    {
        public TcpAccessState OldState { get; private set; }
        public TcpAccessState NewState { get; private set; }

        public StateChangedEventArgs(TcpAccessState oldState, TcpAccessState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
    }
}
