/*
 * Keeps a GameSparks session for the game by signing in with a username and password, registering
 * a new account, or falling back to anonymous device authentication, and it raises events for each
 * outcome. Login, Register and AuthenticateWithDevice each record their request in a pending set
 * before sending and clear it once the response is handled. TryAuthenticated reads that set to
 * defer work until every outstanding authentication has answered. The user names, display name and
 * device user id round-trip through Serialize and the constructor. The game version is pushed to
 * the server on every GameSparks authentication until Delete is called.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.InternalUtilities;
using GameSparks.RT;
using StorageHelpers;
using UnityEngine;
using TCG.Utilities;

namespace GameSparks
{
	public class GameSparksAuthenticator : GameSparksControllerBase
	{
		private const string UsernameKey = "Username";
		private const string LastUsernameKey = "LastUsername";
		private const string PasswordKey = "Password";
		private const string DisplayNameKey = "DisplayName";
		private const string DeviceUserIdKey = "DeviceUserId";
		private const string GameVersionJsonKey = "GameVersion";


		public event Action LoggedInEvent;
		public event Action LoggedOutEvent;
		public event Action RegisteredEvent;
		public event Action DeviceAuthenticatedEvent;
		private event Action _receivedAuthenticationResponseEvent;


		public bool IsLoggedIn
		{
			// A session counts as a logged-in account only when its platform user id differs from
			// the id last returned by device authentication and a username is held, so a
			// device-only session reads as not logged in.
			get { return IsAuthenticated && GS.GSPlatform.UserId != DeviceUserId && !string.IsNullOrEmpty( CurrentUsername ); }
		}


		public bool IsAuthenticated
		{
			get { return GS.Available && GS.Authenticated && !string.IsNullOrEmpty( GS.GSPlatform.UserId ); }
		}


		/// <summary>
		/// Entries stay in the set until a response is processed or they age out, so this can stay
		/// true briefly after the callback of the last request has already run.
		/// </summary>
		public bool IsAuthenticating => _pendingAuthenticationRequests.Count > 0;


		public string LastUsername { get; private set; }


		public string CurrentUsername { get; private set; }


		public string DisplayName { get; private set; }


		public string UserId
		{
			get { return GS.Authenticated ? GS.GSPlatform.UserId : string.Empty; }
		}


		public string DeviceUserId { get; private set; }


		private string _usingPassword = string.Empty;
		/// <summary>
		/// Each entry pairs the UTC tick count at send time with the request object, which is the
		/// handle used to remove it again.
		/// </summary>
		private HashSet<KeyValuePair<long, object>> _pendingAuthenticationRequests =
			new HashSet<KeyValuePair<long, object>>();


		/// <summary>
		/// Restores the saved state first, then subscribes so every later authentication sends the
		/// game version. If GameSparks is already authenticated, the version is also sent once
		/// immediately.
		/// </summary>
		public GameSparksAuthenticator( Dictionary<string, object> storage )
		{
			Deserialize( storage );

			GS.GameSparksAuthenticated += SendUpdateGameVersion;

			if ( GS.Authenticated )
				SendUpdateGameVersion( string.Empty );
		}


		public Dictionary<string, object> Serialize()
		{
			var storage = new Dictionary<string, object>();
			storage.Set( UsernameKey, CurrentUsername );
			storage.Set( LastUsernameKey, LastUsername );
			// The password stays in memory only; GS keeps its own session between starts.
			storage.Set( DisplayNameKey, DisplayName );
			storage.Set( DeviceUserIdKey, DeviceUserId );
			return storage;
		}


		private void Deserialize( Dictionary<string, object> storage )
		{
			CurrentUsername = storage.Get<string>( string.Empty, UsernameKey );
			// The stored LastUsername is used only when no current username was saved; otherwise
			// the current username wins.
			LastUsername = string.IsNullOrEmpty( CurrentUsername )
				? storage.Get<string>( string.Empty, LastUsernameKey )
				: CurrentUsername;
			_usingPassword = storage.Get<string>( string.Empty, PasswordKey );
			DisplayName = storage.Get<string>( string.Empty, DisplayNameKey );
			DeviceUserId = storage.Get<string>( string.Empty, DeviceUserIdKey );
		}


		public void Delete()
		{
			// This must run before the instance is discarded, or the GameSparks event keeps
			// calling SendUpdateGameVersion on it.
			GS.GameSparksAuthenticated -= SendUpdateGameVersion;
			_pendingAuthenticationRequests.Clear();
		}


		public void Login( string username, string password, Action<Result> callback )
		{
			if ( !GS.Available )
			{
				callback.Fire( new Result( GSError.NoConnection ) );
				return;
			}

			var gsRequestData = new GSRequestData();
			gsRequestData.AddString( GameVersionJsonKey, "1.4.5" );

			var request = new AuthenticationRequest()
				.SetMaxResponseTimeInSeconds( RequestTimeoutSeconds )
				.SetUserName( username )
				.SetPassword( password )
				.SetScriptData( gsRequestData );

			AddAuthenticationRequest( request );

			request.Send( ( response ) =>
			{
				if ( !response.HasErrors )
				{
					LastUsername = username;
					CurrentUsername = username;
					DisplayName = response.DisplayName;
					_usingPassword = password;
				}

				Result result = FormulateResult( response );

				if ( result.Error == GSError.Other )
				{
					LogErrors( response );
				}
				else if ( result.Error == GSError.InvalidUserOrPassword )
				{
					// A rejected username or password clears the held credentials, so a later
					// TryAuthenticated falls through to device authentication instead of retrying
					// the same login.
					Logout();
				}

				if ( result.Success )
					LoggedInEvent.Fire();
				callback.Fire( result );
				OnAuthenticationResponseProcessed( request );
			} );
		}


		public void Register( string displayName, string username, string password, Action<Result> callback )
		{
			if ( !GS.Available )
			{
				callback.Fire( new Result( GSError.NoConnection ) );
				return;
			}

			var gsRequestData = new GSRequestData();
			gsRequestData.AddString( GameVersionJsonKey, "1.4.5" );

			var request = new RegistrationRequest()
				.SetMaxResponseTimeInSeconds( RequestTimeoutSeconds )
				.SetUserName( username )
				.SetPassword( password )
				.SetDisplayName( displayName )
				.SetScriptData( gsRequestData );

			AddAuthenticationRequest( request );

			request.Send( ( response ) =>
			{
				if ( !response.HasErrors )
				{
					DisplayName = displayName;
					LastUsername = username;
					CurrentUsername = username;
					_usingPassword = password;
					// The platform user id is set from the registration response, so UserId and
					// IsLoggedIn reflect the new account.
					GS.GSPlatform.UserId = response.UserId;
				}

				Result result = FormulateResult( response );

				if ( result.Error == GSError.Other )
				{
					LogErrors( response );
				}

				if ( result.Success )
					RegisteredEvent.Fire();
				callback.Fire( result );
				OnAuthenticationResponseProcessed( request );
			} );
		}


		/// <summary>
		/// The action always runs exactly once, whatever the outcome. Example: with stored
		/// credentials that are now rejected, Login calls Logout and then this callback. The login
		/// request is still pending, so the retry queues itself. When the request is removed, the
		/// queue fires and the next attempt takes the device branch.
		/// </summary>
		public void TryAuthenticated( Action action )
		{
			if ( IsAuthenticated )
			{
				action.Invoke();
			}
			else if ( IsAuthenticating )
			{
				SubscribeToInternalAuthenticatedCallback( () => { TryAuthenticated( action ); } );
			}
			else if ( !string.IsNullOrEmpty( CurrentUsername ) && !string.IsNullOrEmpty( _usingPassword ) )
			{
				Login( CurrentUsername, _usingPassword, ( result ) =>
				{
					if ( result.Error != GSError.None && result.Error != GSError.Other )
					{
						Debug.LogErrorFormat( "[GS] Error while authenticating with user:\n{0}", result.Error );
					}

					if ( result.Error == GSError.InvalidUserOrPassword )
					{
						TryAuthenticated( action );
					}
					else
					{
						action.Invoke();
					}
				} );
			}
			else
			{
				AuthenticateWithDevice( ( result ) =>
				{
					if ( result.Error != GSError.None && result.Error != GSError.Other )
					{
						Debug.LogErrorFormat( "[GS] Error while authenticating with device:\n{0}", result.Error );
					}

					action.Invoke();
				} );
			}
		}


		public void AuthenticateWithDevice( Action<Result> callback )
		{
			if ( !GS.Available )
			{
				callback.Fire( new Result( GSError.NoConnection ) );
				return;
			}

			var gsRequestData = new GSRequestData();
			gsRequestData.AddString( GameVersionJsonKey, "1.4.5" );

			var request = new DeviceAuthenticationRequest();
			request.SetScriptData( gsRequestData );
			AddAuthenticationRequest( request );

			request.Send( ( response ) =>
			{
				Result result = FormulateResult( response );

				if ( result.Error == GSError.Other )
				{
					LogErrors( response );
				}

				if ( !response.HasErrors )
				{
					CurrentUsername = string.Empty;
					_usingPassword = string.Empty;
					// The stored device user id is what IsLoggedIn compares against to tell a
					// device session from an account session.
					DeviceUserId = response.UserId;

					DeviceAuthenticatedEvent.Fire();
				}

				callback.Fire( result );
				OnAuthenticationResponseProcessed( request );
			} );
		}


		public void SwitchUser( string username, string password, Action<Result> callback )
		{
			// Asking to switch to the user named in LastUsername returns GSError.Other without
			// sending any request.
			if ( username == LastUsername )
			{
				callback.Fire( new Result( GSError.Other ) );
				return;
			}
			
			Login( username, password, callback );
		}


		public void Logout()
		{
			// IsLoggedIn is read before the username is cleared, because clearing it would make
			// the check false.
			bool authenticating = IsLoggedIn;

			_usingPassword = string.Empty;
			CurrentUsername = string.Empty;
			GS.Reset();

			if ( authenticating )
			{
				Action<bool> onAvailableCallback = null;
				// The handler removes itself before firing, so LoggedOutEvent fires once, on the
				// next GameSparks availability change after the reset.
				onAvailableCallback = ( available ) =>
				{
					GS.GameSparksAvailable -= onAvailableCallback;
					LoggedOutEvent.Fire();
				};
				GS.GameSparksAvailable += onAvailableCallback;
			}
		}


		private void SendUpdateGameVersion( string obj )
		{
			TryAuthenticated( () =>
			{
				new LogEventRequest_UpdateGameVersion()
					.SetMaxResponseTimeInSeconds( RequestTimeoutSeconds )
					.Set_Version( "1.4.5" )
					.SetDurable( true )
					.Send( response =>
					{
						Result result = FormulateResult( response );
						if ( !result.Success )
							LogErrors( response );
					} );
			} );
		}
		

		private void AddAuthenticationRequest( object requestHandle )
		{
			_pendingAuthenticationRequests.Add( new KeyValuePair<long, object>( DateTime.UtcNow.Ticks, requestHandle ) );
		}


		private void OnAuthenticationResponseProcessed( object requestHandle )
		{
			// The cutoff is the current time minus the timeout in ticks, at 10,000,000 ticks per
			// second. For a 30-second timeout it is now minus 300,000,000, so any entry sent
			// earlier than that is dropped as well.
			var removeRequestBefore = DateTime.UtcNow.Ticks - new TimeSpan( 0, 0, RequestTimeoutSeconds ).Ticks;
			// Waiting callbacks fire only when this call removed something and left the set empty,
			// so one response among several outstanding ones waits for the rest.
			if ( _pendingAuthenticationRequests.RemoveWhere( kvp => kvp.Value == requestHandle || kvp.Key < removeRequestBefore ) > 0 &&
			     _pendingAuthenticationRequests.Count == 0 )
			{
				// The list is detached before it is invoked, so callbacks that subscribe again
				// during the call go on a fresh list and are not wiped out.
				Action actionCopy = _receivedAuthenticationResponseEvent;
				_receivedAuthenticationResponseEvent = null;
				actionCopy.Fire();
			}
		}


		private void SubscribeToInternalAuthenticatedCallback( Action action )
		{
			_receivedAuthenticationResponseEvent += action;
		}
	}
}
