/*
 * Adds a Set_Source overload taking a CardFoundSource; it converts the enum to a string and leaves
 * the source unset when the conversion returns null.
 */
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;

using TCG.Model;

namespace TCG.GameSparks {

public static class LogEventRequest_CardUnlocked_ExtensionMethods {
  public static LogEventRequest_CardUnlocked Set_Source(this LogEventRequest_CardUnlocked request, CardFoundSource source) {
    string strSource = TCGFeedController.CardFoundSourceToString(source);
    if(strSource != null)
      request.Set_Source(strSource);
    return request;
  }
}
}
