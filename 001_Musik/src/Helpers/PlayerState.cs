/*
 * Process-wide static player state: icon file names and labels for play and pause, the current
 * machine state, and the items, stream and track currently or last in use. Any code that reads or
 * writes these static fields shares the same values.
 */
using System.Collections.Generic;
using IxtaRo.Models;
using MediaManager.Library;
using Musik.Models;

namespace Musik.Helpers
{
    public class PlayerState
    {
        public const string Pause = "pause.png";
        public const string Play = "play.png";
        public const string PlayWaiting = "playwaiting.png";
        public const string PauseButton = "pauseblanc.png";
        public const string PlayButton = "playblanc.png";

        public const string PauseString = "PAUSE";
        public const string PlayString = "ECOUTE";

        /// <summary>
        /// Starts at Stop until some caller moves it through the Machine values.
        /// </summary>
        public static Machine State = Machine.Stop;

        public static TelrovoItem CurrentPlaying = null;

        public static TelrovoItem LastPlaying = null;

        public static TelrovoItem CurrentSelected = null;

        public static Stream CurrentStream = null;

        public static Piste CurrentPiste = null;

        public static IMediaItem LastMediaItem = null;

        /// <summary>
        /// Tracks keyed by string, created empty once for the whole process.
        /// </summary>
        public static Dictionary<string,Piste> PlaylistItems = new Dictionary<string,Piste>();

        public enum Machine
        {
            Starting,
            Playing,
            Pause,
            Stop
        }
    }
}
