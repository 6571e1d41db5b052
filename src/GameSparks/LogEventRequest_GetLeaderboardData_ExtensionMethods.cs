/*
 * Adds bool overloads for the leaderboard request's AroundMe and FriendsOnly setters. Each wraps
 * the flag in a GSRequestData under the key "value" and returns the request so calls can chain.
 */
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace TCG.GameSparks {

public static class LogEventRequest_GetLeaderboardData_ExtensionMethods {
  private const string BoolValueKey = "value";

  public static LogEventRequest_GetLeaderboardData Set_AroundMe(this LogEventRequest_GetLeaderboardData request, bool value) {
    return request.Set_AroundMe(new GSRequestData().AddBoolean(BoolValueKey, value));
  }

  public static LogEventRequest_GetLeaderboardData Set_FriendsOnly(this LogEventRequest_GetLeaderboardData request, bool value) {
    return request.Set_FriendsOnly(new GSRequestData().AddBoolean(BoolValueKey, value));
  }
}
}
