using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CGWeb.Games;
using CGWeb.Services;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;

namespace CGWeb.Hubs
{
	/// <summary>
	/// Handles communication regarding <see cref="UserRoom"/>s hosting games and their state. This class can not be inherited.
	/// </summary>
	[Authorize(Users = "", Roles = RoleManager.GameroomHubRoles, RequireOutgoing = true), HubName("games")]
	public class GameroomHub : Hub
	{
		private static readonly JsonSerializer serializer = new JsonSerializer();

		internal static void Init()
		{
			Lobby.Instance.CustomGameCreated += (source, args) =>
				{
					var room = args.UserRoom as Gameroom;
					// Every custom room gets its start handler hooked when the lobby creates it,
					// so owners who create through other paths are covered too.
					room.GameStarting += NotifyGameStarting;
				};
		}
		/// <summary>
		/// Used for queued games; it joins all players to the room group on this hub before running
		/// the usual start sequence.
		/// </summary>
		private static void NotifyAutomatedGameStarting(object source, EventArgs args)
		{
			var gameroom = source as Gameroom;
			var tasks = new Task[gameroom.Count];
			int i = 0;
			foreach (var player in gameroom)
			{
				tasks[i] = HubHelper.GameHubContext.Groups.Add(player.ConnectionId, gameroom.Id);
				i++;
			}
			try
			{
				// Blocks until every group add completes; a cancelled add surfaces as a
				// TimeoutException with a hint, any other failure is rethrown unchanged.
				Task.WaitAll(tasks);
			}
			catch (AggregateException ex)
			{
				if (ex.InnerException.GetType() == typeof(TaskCanceledException))
				{
					throw new TimeoutException("SignalR could not reach a client in 5 seconds. This may be caused by lag or by not having any event handlers for the GameroomHub at your client side", ex);
				}
				throw;
			}
			NotifyGameStarting(source, args);
		}
		/// <summary>
		/// Adds every player to the room's group on the game-specific hub first, then announces the
		/// start on this hub, so clients are in the game hub group before they are told the game is
		/// starting.
		/// </summary>
		private static void NotifyGameStarting(object source, EventArgs args)
		{
			var gameroom = source as Gameroom;
			// Subscribed here so the end notice is only raised for games that actually started; it
			// is removed again in UnhookEvents.
			gameroom.GameEnded += NotifyGameEnded;
			var hub = HubHelper.GetGameHubContext(gameroom);
			// Sized from Count before the loop, so the room's membership must not change while the
			// array is filled.
			var tasks = new Task[gameroom.Count];
			int i = 0;
			foreach (var player in gameroom)
			{
				tasks[i] = hub.Groups.Add(player.ConnectionId, gameroom.Id);
				i++;
			}
			try
			{
				Task.WaitAll(tasks);
			}
			catch (AggregateException ex)
			{
				if (ex.InnerException.GetType() == typeof(TaskCanceledException))
				{
					throw new TimeoutException("SignalR could not reach a client in 5 seconds. This may be caused by lag or by not having any event handlers for the GameroomHub at your client side", ex);
				}
				throw;
			}
			HubHelper.GameHubContext.Clients.Group(gameroom.Id).gameStarting();
		}
		private static void NotifyGameEnded(object source, EventArgs args)
		{
			var gameroom = source as Gameroom;
			Action task = () =>
				{
					HubHelper.GameHubContext.Clients.Group(gameroom.Id).gameEnded();
					var hub = HubHelper.GetGameHubContext(gameroom);
					foreach (var player in gameroom)
					{
						hub.Groups.Remove(player.ConnectionId, gameroom.Id);
					}
				};
			// Clients get gameEnded and leave the groups 10 seconds later, giving the end screen
			// time before group messages stop; the handlers are unhooked right away.
			Task.Delay(TimeSpan.FromSeconds(10)).ContinueWith(param => task());

			UnhookEvents(gameroom);
		}
		/// <summary>
		/// Removes every handler this hub may have added, so a room reused for another game is not
		/// notified twice.
		/// </summary>
		private static void UnhookEvents(Gameroom room)
		{
			room.GameStarting -= NotifyGameStarting;
			room.GameStarting -= NotifyAutomatedGameStarting;
			room.GameEnded -= NotifyGameEnded;
		}

		/// <summary>
		/// Allows an user to create a custom <see cref="Gameroom"/>.
		/// </summary>
		/// <param name="roomName">Name of the new gameroom. If <b>null</b>, a name will be automatically provided.</param>
		/// <param name="gameName">Name of the <see cref="Game"/> to be created.</param>
		/// <param name="mode">Serialized object containg creation parameters.</param>
		public IActionResult<Gameroom> TryCreateCustomGameroom(string roomName, string gameName, string mode)
		{
			var user = Context.User as User;
			var gameInfo = ServiceManager.ResolveGame(gameName);

			if (gameInfo == null)
				return new ParameterizedActionResult<Gameroom>(false, ServerErrorMessages.NoGameActivator, null);

			using (var input = new StringReader(mode))
			{
				//Deserialize mode, create an instance of the desired game and create a room with it
				var args = serializer.Deserialize(input, gameInfo.GameCreationArgsType) as IGameCreationArgs;
				var game = gameInfo.Activator(args);
				return Lobby.Instance.TryCreateCustomGame(user, roomName, game);
			}
		}

		/// <summary>
		/// Used in the room.
		/// Invites users to the gameroom the user is in.
		/// </summary>
		/// <param name="usernames">Usernames of the invited users.</param>
		public void InviteToGameroom(params string[] usernames)
		{
			var user = Context.User as User;
			// Invitations are only sent from an active room that has not started; unknown
			// usernames are skipped silently.
			if (user.PlayerState != PlayerState.InGameroom)
				return;
			var room = user.GetGameroom();
			if (room == null)
				return;
			if (!room.IsActive || room.HasStarted)
				return;

			User otherUser;
			foreach (var item in usernames)
			{
				otherUser = Lobby.Instance.FindUserByName(item);
				if (otherUser != null)
				{
					Clients.Client(otherUser.ConnectionId).invitedToGame(room.Id, user);
				}
			}
		}

		/// <summary>
		/// Allows an user to connect to a <see cref="Gameroom"/> in Lobby, by its ID.
		/// </summary>
		/// <param name="gameroomId">ID of the <see cref="Gameroom"/>.</param>
		public IActionResult<UserRoom> TryJoinGameroom(string gameroomId)
		{
			var room = Lobby.Instance.FindGameroom(gameroomId);
			return HubHelper.JoinRoom(Context.User as User, room);
		}
		/// <summary>
		/// Allows the user to leave the gameroom it is connected to.
		/// </summary>
		public void LeaveGameroom()
		{
			var user = Context.User as User;

			//Leaves the gameroom
			var gameroom = Gameroom.GetGameroomOfUser(user);
			HubHelper.LeaveRoom(user, gameroom, "User request");
		}
		/// <summary>
		/// Inserts this user queue for a publicly available game, if any.
		/// </summary>
		/// <param name="gameName">Name of the game.</param>
		/// <param name="mode">Serialized object containg creation parameters.</param>
		public IActionResult TryQueueForGame(string gameName, string mode)
		{
			// Null arguments throw instead of returning a failed result.
			if (gameName == null)
				throw new ArgumentNullException("gameName");
			if (mode == null)
				throw new ArgumentNullException("mode");

			var user = Context.User as User;
			var gameInfo = ServiceManager.ResolveGame(gameName);

			if (gameInfo == null)
				return new ParameterizedActionResult<Gameroom>(false, ServerErrorMessages.NoGameActivator, null);

			using (var input = new StringReader(mode))
			{
				//Deserialize mode, create an instance of the desired game and create a room with it
				var args = serializer.Deserialize(input, gameInfo.GameCreationArgsType) as IGameCreationArgs;
				var game = gameInfo.Activator(args);
				// Queued rooms get the automated start handler, which also adds the players to
				// this hub's group.
				return Lobby.Instance.TryQueueUserForGame(user, game, NotifyAutomatedGameStarting);
			}
		}
		/// <summary>
		/// Tries to make the room owner's room join a started match.
		/// </summary>
		public IActionResult TryStartGame()
		{
			var user = Context.User as User;
			var room = Gameroom.GetGameroomOfUser(user);
			if (room == null)
			{
				return DefaultActionResult.Failure;
			}
			bool succeeded = room.TryStartGame();
			if (succeeded)
			{
				return DefaultActionResult.Success;
			}
			else
			{
				return DefaultActionResult.Failure;
			}
		}

		/// <summary>
		/// Allows a <see cref="Gameroom"/> owner to kick a user from its gameroom.
		/// </summary>
		/// <param name="username">Name of the user.</param>
		/// <param name="reason">Kick reason.</param>
		public void KickPlayer(string username, string reason)
		{
			if (username == null)
				throw new ArgumentNullException("username");
			if (reason == null)
				throw new ArgumentNullException("reason");

			var user = Context.User as User;
			var gameroom = Gameroom.GetGameroomOfUser(user);
			// Only the owner of the caller's own room can kick, and the kicked user leaves with
			// the reason prefixed by "Kicked: ".
			if (gameroom != null && gameroom.Owner == user)
			{
				var other = Lobby.Instance.FindUserByName(username);
				if (other != null)
				{
					HubHelper.LeaveRoom(other, gameroom, "Kicked: " + reason);
				}
			}
		}
	}
}
