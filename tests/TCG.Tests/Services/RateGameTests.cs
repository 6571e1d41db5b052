/*
 * Tests when the rating prompt may show. Declining it uses up every token the server has sent, and
 * only a token that is new in a later props download lets it show again. Once the player has
 * rated, it does not show at all. Each EndSession saves and the next StartSession reloads, so each
 * check after a restart also shows that the state was kept.
 */
using System;
using System.Collections.Generic;
using StudioWebApi;
using Xunit;

namespace TCG.Tests.Services
{
    public class RateGameTests : ServicesTestBase
    {
        [Fact]
        public void ThePromptNeedsANewTokenFiveMinutesAfterTheLastOneAndNoRating_KeptAcrossASave()
        {
            var rate = StartSession().RateGameController;
            var web = AddWebClient();
            // The first download creates the server-side user, so FindUser on the next line can
            // find it by the client's key.
            Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));
            var user = WebApiServer.FindUser(web.UserKey);
            user.Fields["adjust_tokens"] = "t1,t2";
            user.Fields["adjust_registered_token"] = "t2";
            // A second download is needed to bring the edited token fields to the client before
            // the gate is checked.
            Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));
            Assert.True(rate.MayShowRatingPopup());

            // Shown and declined: its tokens are used up.
            rate.LastTimeRatingAsked = DateTime.UtcNow;
            rate.ConsumeAllTokens();
            EndSession();
            rate = StartSession().RateGameController;
            Assert.False(rate.TimeBetweenRatingsDidElapse);
            // Five minutes back is enough for the waiting time, so the false result must come from
            // there being no unused token.
            rate.LastTimeRatingAsked = DateTime.UtcNow.AddMinutes(-5);
            Assert.False(rate.MayShowRatingPopup());

            // A new token from the server asks again, unless the player has rated.
            user.Fields["adjust_tokens"] = "t1,t2,t3";
            Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));
            Assert.True(rate.MayShowRatingPopup());
            rate.HasGivenRating = true;
            EndSession();
            Assert.False(StartSession().RateGameController.MayShowRatingPopup());
        }
    }
}
