using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using CGWeb.Games;
using CGWeb.Services;
namespace CGWeb.Hubs
{
	/// <summary>
	/// Helper class for dealing with the important parts of the code.
	/// </summary>
	internal static class HubHelper
	{
		/// <summary>
		/// Filled lazily from GlobalHost on first use; the getters are not locked.
		/// </summary>
		private static IHubContext chat;
		private static IHubContext game;
		private static IHubContext lobby;

		/// <summary>
		/// The <see cref="ChatroomHub"/> instance.
		/// </summary>
		public static IHubContext ChatHubContext
		{
			get
			{
				if (chat == null)
				{
					chat = GlobalHost.ConnectionManager.GetHubContext<ChatroomHub>();
				}
				return chat;
			}
		}
		/// <summary>
		/// The <see cref="GameroomHub"/> instance.
		/// </summary>
		public static IHubContext GameHubContext
		{
			get
			{
				if (game == null)
				{
					game = GlobalHost.ConnectionManager.GetHubContext<GameroomHub>();
				}
				return game;
			}
		}
		/// <summary>
		/// The <see cref="LobbyHub"/> instance.
		/// </summary>
		public static IHubContext LobbyHubContext
		{
			get
			{
				if (lobby == null)
				{
					lobby = GlobalHost.ConnectionManager.GetHubContext<LobbyHub>();
				}
				return lobby;
			}
		}

		/// <summary>
		/// Every room the lobby creates gets join and leave notices hooked.
		/// </summary>
		public static void Init()
		{
			//Room event handlers
			Lobby.Instance.UserRoomCreated += HookUserRoomEvents;
		}

		/// <summary>
		/// Tries to connect the specified user to the specified <see cref="Chatroom"/>. The user will then be able to receive room messages.
		/// </summary>
		public static IActionResult<UserRoom> JoinRoom(User user, UserRoom room)
		{
			if (room == null)
			{
				return new ParameterizedActionResult<UserRoom>(false, ServerErrorMessages.RoomNotFound, null);
			}

			var result = room.TryConnectUser(user);
			if (!result.HasSucceeded)
			{
				// A failed connect keeps the room's own result and returns no room.
				return new ParameterizedActionResult<UserRoom>(result, null);
			}
			return new ParameterizedActionResult<UserRoom>(result, room);
		}
		/// <summary>
		/// Disconnects the specified user of the specified <see cref="Chatroom"/>, usually because of leaving or connection loss.
		/// </summary>
		public static void LeaveRoom(User user, UserRoom room, string reason)
		{
			if (room != null)
			{
				room.DisconnectUser(user, reason);
			}
		}
		private static void HookUserRoomEvents(object source, UserRoomEventArgs args)
		{
			args.UserRoom.UserJoined += NotifyUserJoined;
			args.UserRoom.UserLeft += NotifyUserLeft;
			// Whoever is in the room already (its creator) joined before these handlers were hooked.
			var hub = args.UserRoom is Chatroom ? ChatHubContext : GameHubContext;
			foreach (var user in args.UserRoom)
				hub.Groups.Add(user.ConnectionId, args.UserRoom.Id);
		}
		private static void NotifyUserJoined(object source, UserEventArgs args)
		{
			var user = args.User;
			var room = source as UserRoom;

			IHubContext hub;
			if (room is Chatroom)
			{
				hub = ChatHubContext;
			}
			else
			{
				hub = GameHubContext;
			}

			// The group is told before the new user is added to it, so the joining user does not
			// get its own userJoined.
			hub.Clients.Group(room.Id).userJoined(room.Id, user);
			hub.Groups.Add(user.ConnectionId, room.Id);
		}
		private static void NotifyUserLeft(object source, UserLeftEventArgs args)
		{
			var user = args.User;
			var room = source as UserRoom;

			IHubContext hub;
			if (room is Chatroom)
			{
				hub = ChatHubContext;
			}
			else
			{
				// Any room that is not a chatroom is treated as a gameroom here.
				hub = GameHubContext;

				//If leaving an already-started gameroom, use the specific game's IHubContext
				var gameroom = source as Gameroom;
				// Once a game has started, players are also in the game hub's group, so a leaving
				// user is removed from it too.
				if (gameroom.HasStarted)
				{
					var otherHub = GetGameHubContext(gameroom);
					otherHub.Groups.Remove(user.ConnectionId, gameroom.Id);
				}
			}

			// The userLeft notice goes out before removal, so the leaving user also receives it.
			hub.Clients.Group(room.Id).userLeft(room.Id, user, args.Reason);
			hub.Groups.Remove(user.ConnectionId, room.Id);
		}

		/// <summary>
		/// Returns the specific game's <see cref="IHubContext"/>, based on the "HubName" standard used.
		/// </summary>
		public static IHubContext GetGameHubContext(Gameroom gameroom)
		{
			var info = ServiceManager.ResolveGame(gameroom.Game.Name);
			var type = info.GameHubType;
			// The default hub name is the type name with its first letter lowercased; a HubName
			// attribute overrides it, for example a type "ChessHub" becomes "chessHub".
			var hubName = char.ToLower(type.Name[0], CultureInfo.InvariantCulture) + type.Name.Substring(1);

			var hubAttributes = type.GetCustomAttributes(typeof(HubNameAttribute), false);
			if (hubAttributes.Length > 0)
			{
				hubName = (hubAttributes.Last() as HubNameAttribute).HubName;
			}

			return GlobalHost.ConnectionManager.GetHubContext(hubName);
		}
		/// <summary>
		/// Changes the <see cref="User"/>'s connection ID to the specified new ID and invalidates the old one. Should be used when a user has
		/// its connection lost to the server, without user logoff. All groups are updated.
		/// </summary>
		/// <param name="user">User to have its connection reestablished.</param>
		/// <param name="newConnectionId">Connection ID to be assigned to the user.</param>
		public static void SetUserConnectionId(User user, string newConnectionId)
		{
			var oldConnectionId = user.ConnectionId;
			user.ConnectionId = newConnectionId;

			//Invalidate old one
			LobbyHubContext.Clients.Client(oldConnectionId).invalidatedConnection();

			//Update groups connections
			//Gameroom
			var gameroom = user.GetGameroom();
			if (gameroom != null)
			{
				GameHubContext.Groups.Remove(oldConnectionId, gameroom.Id);
				GameHubContext.Groups.Add(newConnectionId, gameroom.Id);

				var hub = GetGameHubContext(gameroom);

				hub.Groups.Remove(oldConnectionId, gameroom.Id);
				hub.Groups.Add(newConnectionId, gameroom.Id);
			}
			//Chatrooms
			var chatrooms = user.GetChatrooms();
			// Chatroom groups on the chat hub are moved to the new connection one by one.
			if (chatrooms != null)
				foreach (var room in chatrooms)
				{
					ChatHubContext.Groups.Remove(oldConnectionId, room.Id);
					ChatHubContext.Groups.Add(newConnectionId, room.Id);
				}
		}
	}
}
