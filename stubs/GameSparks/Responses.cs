// Stand-in for the GameSparks SDK's response classes (GameSparks.Api.Responses), written for this port.
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class GSTypedResponse
    {
        public GSTypedResponse(GSData response)
        {
            BaseData = response ?? new GSData();
        }

        public GSData BaseData { get; private set; }

        public bool HasErrors
        {
            get { return BaseData.ContainsKey("error"); }
        }

        public GSData Errors
        {
            get { return BaseData.GetGSData("error"); }
        }

        public GSData ScriptData
        {
            get { return BaseData.GetGSData("scriptData"); }
        }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData response) : base(response) { }
        public string DisplayName { get { return BaseData.GetString("displayName"); } }
        public string UserId { get { return BaseData.GetString("userId"); } }
    }

    public class RegistrationResponse : GSTypedResponse
    {
        public RegistrationResponse(GSData response) : base(response) { }
        public string DisplayName { get { return BaseData.GetString("displayName"); } }
        public string UserId { get { return BaseData.GetString("userId"); } }
    }

    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData response) : base(response) { }
    }

    public class LeaderboardData
    {
        public LeaderboardData(GSData data)
        {
            BaseData = data ?? new GSData();
        }

        public GSData BaseData { get; private set; }
        public string UserName { get { return BaseData.GetString("userName"); } }
        public string UserId { get { return BaseData.GetString("userId"); } }
        public long? Rank { get { return BaseData.GetLong("rank"); } }
    }

    /// <summary>Generated for the game's GlobalScoreLB leaderboard.</summary>
    public class _LeaderboardEntry_GlobalScoreLB : LeaderboardData
    {
        public _LeaderboardEntry_GlobalScoreLB(GSData data) : base(data) { }
        public string Deck { get { return BaseData.GetString("Deck"); } }
        public long? Points { get { return BaseData.GetLong("Points"); } }
    }
}
