/*
 * Friend features built on the game backend: fetching the player's own invite code and adding a
 * friend by another player's code. Invite codes are cached per user id in _inviteCodes, which
 * round-trips through the storage dictionary via the constructor and Serialize. As a result, a
 * code is requested from the server once per account and then served locally. Both calls report
 * through a result object passed to the callback. Failures carry a GSError with an empty code or a
 * null friend name, and a successful add also raises OnFriendsChanged.
 */
using System;
using System.Collections.Generic;
using TCG.Controller;
using UnityEngine;
using TCG.Utilities;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace TCG.GameSparks
{
    public class FriendsController: GameSparksControllerBase
    {
        /// <summary>
        /// Failed lookups in this controller set InviteCode to the empty string.
        /// </summary>
        public class InviteCodeResult: Result
        {
            public InviteCodeResult(GSError error, string inviteCode): base(error)
            {
                InviteCode = inviteCode;
            }

            public string InviteCode { get; private set; }
        }

        /// <summary>
        /// Failed adds leave FriendName null; a successful add always carries a non-empty name.
        /// </summary>
        public class AddFriendResult: Result
        {
            public AddFriendResult(GSError error, string friendName): base(error)
            {
                FriendName = friendName;
            }

            public string FriendName { get; private set; }
        }

        private const string InviteCodesKey = "InviteCodes";

        private const string FriendNameJsonKey = "FriendName";
        private const string InviteCodeJsonKey = "FriendCode";

        /// <summary>
        /// Maps a backend user id to that user's invite code, so separate accounts on one device
        /// keep separate codes.
        /// </summary>
        private Dictionary<string, string> _inviteCodes = new Dictionary<string, string>();

        public FriendsController(System.Collections.Generic.Dictionary<string, object> storage, GameSparksAuthenticator authenticator)
        {
            Authenticator = authenticator;
            Deserialize(storage);
        }

        public event Action OnFriendsChanged;

        private GameSparksAuthenticator Authenticator { get; set; }

        void Deserialize(Dictionary<string, object> storage)
        {
            // A new empty dictionary is supplied as the default for storage that has no
            // InviteCodes entry.
            _inviteCodes = StorageHelpers.SubDictionary.Get(storage, new Dictionary<string, string>(), InviteCodesKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var result = new Dictionary<string, object>();
            StorageHelpers.SubDictionary.Set(result, InviteCodesKey, _inviteCodes);
            return result;
        }

        public void GetInviteCode(Action<InviteCodeResult> callback)
        {
            // Login is checked first because the cache lookup below is keyed by the current
            // UserId.
            if(!Authenticator.IsLoggedIn)
            {
                callback.Fire(new InviteCodeResult(GSError.NotLoggedIn, string.Empty));
                return;
            }

            if(_inviteCodes.ContainsKey(Authenticator.UserId))
            {
                callback.Fire(new InviteCodeResult(GSError.None, _inviteCodes[Authenticator.UserId]));
                return;
            }

            new LogEventRequest_GetFriendCode().Send(response => {
                var result = FormulateResult(response);
                // Only GSError.Other responses have their errors logged; other errors reach the
                // caller unlogged.
                if (result.Error == GSError.Other){
                    LogErrors(response);
                }
                if(!result.Success || response.ScriptData==null)
                {
                    callback.Fire(new InviteCodeResult(result.Error, string.Empty));
                    return;
                }
                // A successful response that lacks the FriendCode field is downgraded to
                // GSError.Other.
                if(!response.ScriptData.ContainsKey(InviteCodeJsonKey))
                {
                    result = new Result(GSError.Other);
                    callback.Fire(new InviteCodeResult(result.Error, string.Empty));
                    return;
                }

                InviteCodeResult inviteCodeResult = new InviteCodeResult(
                    GSError.None
                    , response.ScriptData.GetString(InviteCodeJsonKey)
                );
                // The code is cached before the callback fires, so a repeat call made from inside
                // the callback is served from the cache.
                _inviteCodes[Authenticator.UserId] = inviteCodeResult.InviteCode;

                callback.Fire(inviteCodeResult);
            });
        }

        public void AddFriend(string friendCode, Action<AddFriendResult> callback = null)
        {
			// Unlike GetInviteCode, this checks the backend connection before the login state, so
			// an offline player gets NoConnection even when logged out.
			if (!GS.Available) {
				callback.Fire(new AddFriendResult(GSError.NoConnection, null));
				return;
			}
            if (! Authenticator.IsLoggedIn)
            {
                callback.Fire(new AddFriendResult(GSError.NotLoggedIn, null));
                return;
            }
            // The request is bounded by RequestTimeoutSeconds from the base class.
            new LogEventRequest_AddFriend()
                .Set_FriendCode(friendCode)
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Send(response => {
                    var result = FormulateResult(response);
                    if (result.Error == GSError.Other){
                        LogErrors(response);
                    }
                    if(!result.Success)
                    {
                        callback.Fire(new AddFriendResult(result.Error, null));
                        return;
                    }

                    var data = response.ScriptData;
                    if(data == null) {
                        Debug.LogError("No script data in the response of AddFriend with FriendCode '" + friendCode + "'");
                        callback.Fire(new AddFriendResult(GSError.Other, null));
                        return;
                    }

                    // Success requires a non-empty FriendName in the script data. A missing or
                    // empty name is logged and reported as GSError.Other.
                    var accountName = data.GetString(FriendNameJsonKey);
                    if(string.IsNullOrEmpty(accountName))
                    {
                        Debug.LogError("User with friendCode '" + friendCode + "' seems to have no display name");
                        callback.Fire(new AddFriendResult(GSError.Other, null));
                        return;
                    }

                    // The caller learns of the new friend before any OnFriendsChanged listener
                    // does.
                    callback.Fire(new AddFriendResult(GSError.None, accountName));
                    OnFriendsChanged.Fire();
                });
        }
    }
}
