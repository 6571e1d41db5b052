// Stand-in for the game's GameSparks server (its cloud code), written for this port: the tournament part.
using GameSparks.Core;

namespace GameSparks.Server
{
    public static partial class GameSparksServer
    {
        private static void ResetTournament()
        {
        }

        /// <summary>Answers the tournament events, or null for any other event.</summary>
        private static GSData HandleTournament(User user, string eventKey, GSData request)
        {
            return null;
        }
    }
}
