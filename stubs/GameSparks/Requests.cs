// Stand-in for the GameSparks SDK's request classes (GameSparks.Api.Requests) and the LogEventRequest_*
// classes the SDK generates for this game's events, written for this port. Send hands the request to the
// in-process server stand-in; the reply reaches the callback on the next frame.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.Server;

namespace GameSparks.Api.Requests
{
    public abstract class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse
    {
        protected GSTypedRequest(string requestType)
        {
            RequestType = requestType;
            Data = new GSRequestData();
        }

        public string RequestType { get; private set; }
        public GSRequestData Data { get; private set; }

        /// <summary>
        /// The seconds argument is ignored in this stub, unlike the GameSparks SDK, which uses it
        /// as the request's response timeout; here the call only returns the same request so chains
        /// still compile.
        /// </summary>
        public TRequest SetMaxResponseTimeInSeconds(int seconds)
        {
            return (TRequest)this;
        }

        /// <summary>
        /// The seconds argument is ignored in this stub, unlike the GameSparks SDK, which uses it
        /// to limit how long the request may wait in the send queue.
        /// </summary>
        public TRequest SetMaxQueueTimeInSeconds(int seconds)
        {
            return (TRequest)this;
        }

        /// <summary>
        /// The flag is ignored in this stub, unlike the GameSparks SDK, where a durable request is
        /// kept and resent after a lost connection.
        /// </summary>
        public TRequest SetDurable(bool durable)
        {
            return (TRequest)this;
        }

        public TRequest SetScriptData(GSData scriptData)
        {
            Data.BaseData["scriptData"] = scriptData;
            return (TRequest)this;
        }

        public void Send(Action<TResponse> callback)
        {
            // The request travels as JSON, so the server never shares objects with the client.
            var request = new GSData((IDictionary<string, object>)GSJson.From(Data.JSON));
            GSData handled = GameSparksServer.Handle(RequestType, request);
            var reply = new GSData((IDictionary<string, object>)GSJson.From(handled.JSON));
            GS.Enqueue(() =>
            {
                if (RequestType.EndsWith("AuthenticationRequest") || RequestType == "RegistrationRequest")
                {
                    if (!reply.ContainsKey("error"))
                    {
                        GS.SetAuthenticated(reply.GetString("userId"));
                    }
                }
                if (callback != null)
                {
                    callback((TResponse)Activator.CreateInstance(typeof(TResponse), reply));
                }
            });
        }
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest() : base("AuthenticationRequest") { }
        public AuthenticationRequest SetUserName(string userName) { Data.AddString("userName", userName); return this; }
        public AuthenticationRequest SetPassword(string password) { Data.AddString("password", password); return this; }
    }

    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest() : base("RegistrationRequest") { }
        public RegistrationRequest SetUserName(string userName) { Data.AddString("userName", userName); return this; }
        public RegistrationRequest SetPassword(string password) { Data.AddString("password", password); return this; }
        public RegistrationRequest SetDisplayName(string displayName) { Data.AddString("displayName", displayName); return this; }
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest")
        {
            Data.AddString("deviceId", GS.DeviceId);
        }
    }

    public abstract class LogEventRequestBase<TRequest> : GSTypedRequest<TRequest, LogEventResponse>
        where TRequest : LogEventRequestBase<TRequest>
    {
        protected LogEventRequestBase(string eventKey) : base("LogEventRequest")
        {
            Data.AddString("eventKey", eventKey);
        }

        protected TRequest Set(string attribute, object value)
        {
            Data.BaseData[attribute] = value;
            return (TRequest)this;
        }
    }


    public class LogEventRequest_AddFriend : LogEventRequestBase<LogEventRequest_AddFriend>
    {
        public LogEventRequest_AddFriend() : base("AddFriend") { }
        public LogEventRequest_AddFriend Set_FriendCode(string value) { return Set("FriendCode", value); }
    }

    public class LogEventRequest_CampaignBattleLost : LogEventRequestBase<LogEventRequest_CampaignBattleLost>
    {
        public LogEventRequest_CampaignBattleLost() : base("CampaignBattleLost") { }
        public LogEventRequest_CampaignBattleLost Set_battleground(long value) { return Set("battleground", value); }
        public LogEventRequest_CampaignBattleLost Set_arena(long value) { return Set("arena", value); }
        public LogEventRequest_CampaignBattleLost Set_deck(GSData value) { return Set("deck", value); }
    }

    public class LogEventRequest_CampaignBattleWon : LogEventRequestBase<LogEventRequest_CampaignBattleWon>
    {
        public LogEventRequest_CampaignBattleWon() : base("CampaignBattleWon") { }
        public LogEventRequest_CampaignBattleWon Set_battleground(long value) { return Set("battleground", value); }
        public LogEventRequest_CampaignBattleWon Set_arena(long value) { return Set("arena", value); }
        public LogEventRequest_CampaignBattleWon Set_deck(GSData value) { return Set("deck", value); }
    }

    public class LogEventRequest_CampaignBattlesWon : LogEventRequestBase<LogEventRequest_CampaignBattlesWon>
    {
        public LogEventRequest_CampaignBattlesWon() : base("CampaignBattlesWon") { }
        public LogEventRequest_CampaignBattlesWon Set_BattlesWon(GSData value) { return Set("BattlesWon", value); }
        public LogEventRequest_CampaignBattlesWon Set_deck(GSData value) { return Set("deck", value); }
    }

    public class LogEventRequest_CardDonated : LogEventRequestBase<LogEventRequest_CardDonated>
    {
        public LogEventRequest_CardDonated() : base("CardDonated") { }
        public LogEventRequest_CardDonated Set_RequestId(string value) { return Set("RequestId", value); }
    }

    public class LogEventRequest_CardRequested : LogEventRequestBase<LogEventRequest_CardRequested>
    {
        public LogEventRequest_CardRequested() : base("CardRequested") { }
        public LogEventRequest_CardRequested Set_CardName(string value) { return Set("CardName", value); }
        public LogEventRequest_CardRequested Set_AmountNeeded(long value) { return Set("AmountNeeded", value); }
    }

    public class LogEventRequest_CardRequestsClaimed : LogEventRequestBase<LogEventRequest_CardRequestsClaimed>
    {
        public LogEventRequest_CardRequestsClaimed() : base("CardRequestsClaimed") { }
        public LogEventRequest_CardRequestsClaimed Set_RequestIds(GSData value) { return Set("RequestIds", value); }
    }

    public class LogEventRequest_CardUnlocked : LogEventRequestBase<LogEventRequest_CardUnlocked>
    {
        public LogEventRequest_CardUnlocked() : base("CardUnlocked") { }
        public LogEventRequest_CardUnlocked Set_CardName(string value) { return Set("CardName", value); }
        public LogEventRequest_CardUnlocked Set_Source(string value) { return Set("Source", value); }
    }

    public class LogEventRequest_CardUpgraded : LogEventRequestBase<LogEventRequest_CardUpgraded>
    {
        public LogEventRequest_CardUpgraded() : base("CardUpgraded") { }
        public LogEventRequest_CardUpgraded Set_CardName(string value) { return Set("CardName", value); }
        public LogEventRequest_CardUpgraded Set_CardLevel(long value) { return Set("CardLevel", value); }
    }

    public class LogEventRequest_CloudSaveFetchMetaData : LogEventRequestBase<LogEventRequest_CloudSaveFetchMetaData>
    {
        public LogEventRequest_CloudSaveFetchMetaData() : base("CloudSaveFetchMetaData") { }
        public LogEventRequest_CloudSaveFetchMetaData Set_DataID(string value) { return Set("DataID", value); }
    }

    public class LogEventRequest_CloudSavePullData : LogEventRequestBase<LogEventRequest_CloudSavePullData>
    {
        public LogEventRequest_CloudSavePullData() : base("CloudSavePullData") { }
        public LogEventRequest_CloudSavePullData Set_DataID(string value) { return Set("DataID", value); }
    }

    public class LogEventRequest_CloudSavePushData : LogEventRequestBase<LogEventRequest_CloudSavePushData>
    {
        public LogEventRequest_CloudSavePushData() : base("CloudSavePushData") { }
        public LogEventRequest_CloudSavePushData Set_DataID(string value) { return Set("DataID", value); }
        public LogEventRequest_CloudSavePushData Set_MetaData(GSData value) { return Set("MetaData", value); }
        public LogEventRequest_CloudSavePushData Set_Data(string value) { return Set("Data", value); }
    }

    public class LogEventRequest_GetFeed : LogEventRequestBase<LogEventRequest_GetFeed>
    {
        public LogEventRequest_GetFeed() : base("GetFeed") { }
        public LogEventRequest_GetFeed Set_Before(long value) { return Set("Before", value); }
        public LogEventRequest_GetFeed Set_Count(long value) { return Set("Count", value); }
    }

    public class LogEventRequest_GetFriendCode : LogEventRequestBase<LogEventRequest_GetFriendCode>
    {
        public LogEventRequest_GetFriendCode() : base("GetFriendCode") { }
    }

    public class LogEventRequest_GetLeaderboardData : LogEventRequestBase<LogEventRequest_GetLeaderboardData>
    {
        public LogEventRequest_GetLeaderboardData() : base("GetLeaderboardData") { }
        public LogEventRequest_GetLeaderboardData Set_LeaderboardShortCode(string value) { return Set("LeaderboardShortCode", value); }
        public LogEventRequest_GetLeaderboardData Set_EntryCount(long value) { return Set("EntryCount", value); }
        public LogEventRequest_GetLeaderboardData Set_EntryOffset(long value) { return Set("EntryOffset", value); }
        public LogEventRequest_GetLeaderboardData Set_AroundMe(GSData value) { return Set("AroundMe", value); }
        public LogEventRequest_GetLeaderboardData Set_FriendsOnly(GSData value) { return Set("FriendsOnly", value); }
    }

    public class LogEventRequest_GetProperties : LogEventRequestBase<LogEventRequest_GetProperties>
    {
        public LogEventRequest_GetProperties() : base("GetProperties") { }
        public LogEventRequest_GetProperties Set_ShortCode(string value) { return Set("ShortCode", value); }
    }

    public class LogEventRequest_GetTournament : LogEventRequestBase<LogEventRequest_GetTournament>
    {
        public LogEventRequest_GetTournament() : base("GetTournament") { }
    }

    public class LogEventRequest_TournamentBattleEnded : LogEventRequestBase<LogEventRequest_TournamentBattleEnded>
    {
        public LogEventRequest_TournamentBattleEnded() : base("TournamentBattleEnded") { }
        public LogEventRequest_TournamentBattleEnded Set_TournamentId(string value) { return Set("TournamentId", value); }
        public LogEventRequest_TournamentBattleEnded Set_Trophies(long value) { return Set("Trophies", value); }
    }

    public class LogEventRequest_TrackEvent : LogEventRequestBase<LogEventRequest_TrackEvent>
    {
        public LogEventRequest_TrackEvent() : base("TrackEvent") { }
        public LogEventRequest_TrackEvent Set_EventName(string value) { return Set("EventName", value); }
        public LogEventRequest_TrackEvent Set_Count(long value) { return Set("Count", value); }
    }

    public class LogEventRequest_UpdateGameVersion : LogEventRequestBase<LogEventRequest_UpdateGameVersion>
    {
        public LogEventRequest_UpdateGameVersion() : base("UpdateGameVersion") { }
        public LogEventRequest_UpdateGameVersion Set_Version(string value) { return Set("Version", value); }
    }
}
