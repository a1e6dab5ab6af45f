/*
 * Keeps the server-wide registry of logged-on users, chatrooms, user-created gamerooms and
 * matchmaking gamerooms, reached through the single instance that Init creates. Users enter
 * through TryLogOnUser and leave through LogOffUser, which also disconnects them from their rooms.
 * Rooms made here are subscribed to RemoveEmptyRooms, so a room whose last user leaves gets
 * closed. Every close goes through CloseUserRoom, which raises UserRoomClosing and UserRoomClosed
 * around disconnecting the members. Matchmaking rooms come from MatchMaker and are announced
 * through UserRoomCreated only when their game starts.
 */
namespace CGWeb {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using CGWeb.Games;

    public class Lobby : ObservableRoom {
        private static Lobby instance;

        /// <summary>
        /// Both user maps hold the same users, keyed by Entity.Name and by Entity.Id. Log-on adds
        /// to both and log-off removes from both.
        /// </summary>
        private IDictionary<string, User> usernameToLoggedUsers;

        private IDictionary<string, User> userIDToLoggedUsers;

        private IDictionary<string, Chatroom> chatrooms;

        /// <summary>
        /// Only these rooms are found by FindGameroom, listed, filtered and closable through
        /// TryCloseCustomGame.
        /// </summary>
        private IDictionary<string, Gameroom> customGamerooms;

        // Gamerooms created inside the server when trying to find a random game
        // and not by a user
        private IDictionary<string, Gameroom> automatedGamerooms;

        /// <summary>
        /// Subscribed to UserLeft of every room created here. When the room is empty, a chatroom is
        /// closed and also removed from the map, so a chat created by a gameroom is still dropped
        /// even though TryCloseChatroom refuses to close it. Any other room is treated as a
        /// gameroom and closed.
        /// </summary>
        private void RemoveEmptyRooms(object source, UserLeftEventArgs args) {
            var room = source as UserRoom;
            if (room.IsEmpty) {
                var chatroom = room as Chatroom;
                if (chatroom != null) {
                    this.TryCloseChatroom(chatroom);
                    this.chatrooms.Remove(chatroom.Id);
                } else {
                    var gameroom = room as Gameroom;
                    this.CloseGameroom(gameroom);
                }
            }
        }

        #region UserRoom events

        /// <summary>
        /// Raised for chatrooms and custom games at creation, and for matchmaking rooms only when
        /// their game starts.
        /// </summary>
        internal event EventHandler<UserRoomEventArgs> UserRoomCreated;

        public event EventHandler<UserRoomEventArgs> UserRoomClosing;

        public event EventHandler<UserRoomEventArgs> UserRoomClosed;

        #endregion

        #region Custom(user-created) gamerooms events

        /// <summary>
        /// Raised only for user-created gamerooms, right after UserRoomCreated and with the same
        /// arguments.
        /// </summary>
        public event EventHandler<UserRoomEventArgs> CustomGameCreated;

        #endregion

        private void OnUserRoomCreated(UserRoomEventArgs args) {
            if (this.UserRoomCreated != null) {
                this.UserRoomCreated(this, args);
            }
        }

        private void OnUserRoomClosing(UserRoomEventArgs args) {
            if (this.UserRoomClosing != null) {
                this.UserRoomClosing(this, args);
            }
        }

        private void OnUserRoomClosed(UserRoomEventArgs args) {
            if (this.UserRoomClosed != null) {
                this.UserRoomClosed(this, args);
            }
        }

        private void OnCustomGameCreated(UserRoomEventArgs args) {
            if (this.CustomGameCreated != null) {
                this.CustomGameCreated(this, args);
            }
        }

        #region Constructors

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static Lobby Instance {
            get { return instance; }
        }

        private Lobby() {
            this.usernameToLoggedUsers = new ConcurrentDictionary<string, User>();
            this.userIDToLoggedUsers = new ConcurrentDictionary<string, User>();
            this.chatrooms = new ConcurrentDictionary<string, Chatroom>();
            this.customGamerooms = new ConcurrentDictionary<string, Gameroom>();
            this.automatedGamerooms = new ConcurrentDictionary<string, Gameroom>();
            // The System user is marked online here without being added to the user maps.
            User.System.ConnectionState = ConnectionState.Online;
        }

        /// <summary>
        /// Each call replaces the instance, discarding all users and rooms held by the previous
        /// one.
        /// </summary>
        internal static void Init() {
            Lobby.instance = new Lobby();
        }

        #endregion

        #region User operations

        internal IActionResult TryLogOnUser(User user) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }

            // The check and the two Adds are one step under the lock, so of two concurrent log-ons
            // with the same key the second is refused.
            lock (this.usernameToLoggedUsers) {
                // A user is refused with DuplicateNameOrId if either its name or its id is already
                // logged on.
                if (this.FindUserByName(user.Name) == null && this.FindUserById(user.Entity.Id) == null) {
                    this.usernameToLoggedUsers.Add(user.Entity.Name, user);
                    this.userIDToLoggedUsers.Add(user.Entity.Id, user);
                    // UserJoined is raised before ConnectionState becomes Online, so its handlers
                    // see the user in the maps but not yet online.
                    this.OnUserJoined(new UserEventArgs(user));
                    user.ConnectionState = ConnectionState.Online;
                    return new DefaultActionResult(true, string.Empty);
                } else {
                    return new DefaultActionResult(false, ServerErrorMessages.DuplicateNameOrId);
                }
            }
        }

        internal void LogOffUser(User user) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }

            if (user.IsLoggedOn) {
                // The user is taken out of both maps before its rooms disconnect it, so lookups
                // during that teardown no longer find it. ConnectionState stays LoggingOff until
                // every room is left and then becomes Offline, and UserLeft is raised last with an
                // empty reason.
                user.ConnectionState = ConnectionState.LoggingOff;
                this.usernameToLoggedUsers.Remove(user.Entity.Name);
                this.userIDToLoggedUsers.Remove(user.Entity.Id);
                var gameroom = Gameroom.GetGameroomOfUser(user);
                if (gameroom != null) {
                    gameroom.DisconnectUser(user);
                }

                var chatrooms = Chatroom.GetChatroomsOfUser(user);
                foreach (var chatroom in chatrooms) {
                    chatroom.DisconnectUser(user);
                }

                user.ConnectionState = ConnectionState.Offline;
                this.OnUserLeft(new UserLeftEventArgs(user, string.Empty));
            }
        }

        /// <summary>
        /// Returns an array copy, so callers may enumerate it while users log on or off; the next
        /// two getters do the same.
        /// </summary>
        public IEnumerable<User> GetLoggedUsers() {
            return userIDToLoggedUsers.Values.ToArray();
        }

        public IEnumerable<Chatroom> GetChatrooms() {
            return chatrooms.Values.ToArray();
        }

        public IEnumerable<Gameroom> GetCustomGamerooms() {
            return customGamerooms.Values.ToArray();
        }

        /// <summary>
        /// Throws ArgumentException for a null or empty name and returns null when no logged-on
        /// user has it. FindUserById and FindChatroom follow the same rule.
        /// </summary>
        public User FindUserByName(string username) {
            if (string.IsNullOrEmpty(username)) {
                throw new ArgumentException("Username is null or empty", "username");
            }

            User user;
            usernameToLoggedUsers.TryGetValue(username, out user);
            return user;
        }

        public User FindUserById(string id) {
            if (string.IsNullOrEmpty(id)) {
                throw new ArgumentException("id is null or empty", "id");
            }

            User user;
            userIDToLoggedUsers.TryGetValue(id, out user);
            return user;
        }

        public Chatroom FindChatroom(string roomId) {
            if (string.IsNullOrEmpty(roomId)) {
                throw new ArgumentException("roomId is null or empty", "roomId");
            }

            Chatroom chat;
            chatrooms.TryGetValue(roomId, out chat);
            return chat;
        }

        /// <summary>
        /// Searches only user-created gamerooms, so a matchmaking room id yields null.
        /// </summary>
        public Gameroom FindGameroom(string gameroomId) {
            if (string.IsNullOrEmpty(gameroomId)) {
                throw new ArgumentException("gameroomId is null or empty", "gameroomId");
            }

            Gameroom gameroom;
            customGamerooms.TryGetValue(gameroomId, out gameroom);
            return gameroom;
        }

        /// <summary>
        /// Empty names and a player count of zero mean any value. With all three open, every custom
        /// room comes back, started ones included; otherwise started rooms are left out. For
        /// example, a filter with no game name, RequiredPlayers 4 and OwnerName "Jo" keeps
        /// unstarted rooms whose game needs 4 players and whose owner name begins with "Jo",
        /// compared ordinally and so case-sensitively.
        /// </summary>
        public IEnumerable<Gameroom> FilterGamerooms(GameFilter filter) {
            bool anyGame = string.IsNullOrEmpty(filter.GameName);
            bool anyMaxPlayersCount = filter.RequiredPlayers == 0;
            bool anyOwner = string.IsNullOrEmpty(filter.OwnerName);
            if (anyGame && anyMaxPlayersCount && anyOwner) {
                return this.customGamerooms.Values.ToArray();
            }

            // Unlike the other branch, this is a lazy query over the live map, evaluated each time
            // the caller enumerates it.
            var filteredGamerooms = this.customGamerooms.Values.Where(
                gameroom => !gameroom.HasStarted
                && (anyGame || filter.GameName == gameroom.Game.Name)
                && (anyMaxPlayersCount || filter.RequiredPlayers == gameroom.Game.RequiredPlayers)
                && (anyOwner || gameroom.Owner.Entity.Name.StartsWith(filter.OwnerName, StringComparison.Ordinal)));

            return filteredGamerooms;
        }
        #endregion

        #region Game playing operations

        /// <summary>
        /// Puts a logged-on user into a matchmaking room and asks the room to start. A null user or
        /// game throws, and a user not logged on gets NotLoggedIn.
        /// </summary>
        internal IActionResult TryQueueUserForGame(User user, Game game, EventHandler gameStartingHandler) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }

            if (game == null) {
                throw new ArgumentNullException("game");
            }

            if (!user.IsLoggedOn) {
                return new DefaultActionResult(false, ServerErrorMessages.NotLoggedIn);
            }

            // MatchMaker returns an unstarted room of the same mode with a free seat, or a fresh
            // one. A fresh room is registered here, subscribed for empty-room closing, and
            // announced through UserRoomCreated only when its game starts.
            var gameroom = MatchMaker.FindAppropriateRoom(game, automatedGamerooms.Values);
            if (!automatedGamerooms.ContainsKey(gameroom.Id)) {
                automatedGamerooms.Add(gameroom.Id, gameroom);
                gameroom.UserLeft += RemoveEmptyRooms;
                gameroom.GameStarting +=
                    delegate(object source, EventArgs args) {
                    this.OnUserRoomCreated(new UserRoomEventArgs(gameroom));
                    };
            }

            var result = gameroom.TryConnectUser(user);
            if (result.HasSucceeded) {
                // Queued players count as ready at once, and TryStartGame is called after every
                // successful join.
                gameroom.PlayersReadyStates[user] = true;
                user.PlayerState = PlayerState.Queued;
                if (gameStartingHandler != null) {
                    // Removed first, so the handler runs once however many players queue.
                    gameroom.GameStarting -= gameStartingHandler;
                    gameroom.GameStarting += gameStartingHandler;
                }

                gameroom.TryStartGame();
            }

            // On a failed join the room's result is returned and the user's player state is left
            // as it was.
            return result;
        }

        internal void LeaveQueue(User user) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }

            // Only a Queued user is disconnected, from the gameroom that
            // Gameroom.GetGameroomOfUser finds for it; other states are ignored.
            if (user.PlayerState == PlayerState.Queued) {
                var gameroom = Gameroom.GetGameroomOfUser(user);
                gameroom.DisconnectUser(user);
            }
        }

        #endregion

        #region Custom gamerooms operations

        /// <summary>
        /// Checks run in order: null arguments throw, then NotLoggedIn, then
        /// AttemptToCreateRoomTooSoon when CanCreateRoom refuses.
        /// </summary>
        internal ParameterizedActionResult<Gameroom> TryCreateCustomGame(User user, string gameroomName, Game game) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }

            if (gameroomName == null) {
                throw new ArgumentNullException("gameroomName");
            }

            if (game == null) {
                throw new ArgumentNullException("game");
            }

            if (!user.IsLoggedOn) {
                return new ParameterizedActionResult<Gameroom>(false, ServerErrorMessages.NotLoggedIn, null);
            }

            if (!user.CanCreateRoom()) {
                return new ParameterizedActionResult<Gameroom>(false, ServerErrorMessages.AttemptToCreateRoomTooSoon, null);
            }

            var room = new Gameroom(gameroomName, game);
            // The creator joins first. The room is registered, LastRoomCreated stamped and both
            // events raised only if that join succeeds; otherwise the join result is returned with
            // a null room and nothing is kept.
            var result = room.TryConnectUser(user);
            if (result.HasSucceeded) {
                this.customGamerooms.Add(room.Id, room);
                user.LastRoomCreated = DateTime.UtcNow;
                room.UserLeft += this.RemoveEmptyRooms;
                var args = new UserRoomEventArgs(room);
                this.OnUserRoomCreated(args);
                this.OnCustomGameCreated(args);
                return new ParameterizedActionResult<Gameroom>(true, string.Empty, room);
            } else {
                return new ParameterizedActionResult<Gameroom>(result, null);
            }
        }

        #endregion

        #region Chatroom operations

        /// <summary>
        /// Uses the same checks and order as TryCreateCustomGame, but registers a chatroom and
        /// raises only UserRoomCreated.
        /// </summary>
        internal ParameterizedActionResult<Chatroom> TryCreateChatroom(User user, string name) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }

            if (name == null) {
                throw new ArgumentNullException("name");
            }

            if (!user.IsLoggedOn) {
                return new ParameterizedActionResult<Chatroom>(false, ServerErrorMessages.NotLoggedIn, null);
            }

            if (!user.CanCreateRoom()) {
                return new ParameterizedActionResult<Chatroom>(false, ServerErrorMessages.AttemptToCreateRoomTooSoon, null);
            }

            var chatroom = new Chatroom(name);
            var result = chatroom.TryConnectUser(user);
            if (result.HasSucceeded) {
                chatrooms.Add(chatroom.Id, chatroom);
                user.LastRoomCreated = DateTime.UtcNow;
                chatroom.UserLeft += this.RemoveEmptyRooms;
                this.OnUserRoomCreated(new UserRoomEventArgs(chatroom));
                return new ParameterizedActionResult<Chatroom>(true, string.Empty, chatroom);
            } else {
                return new ParameterizedActionResult<Chatroom>(result, null);
            }
        }
        #endregion

        #region Gameroom operations

        /// <summary>
        /// Rooms not in the custom map, such as matchmaking rooms, are refused with
        /// AttemptToCloseAutomatedGameroom and left open.
        /// </summary>
        internal IActionResult TryCloseCustomGame(Gameroom gameroom) {
            if (gameroom == null) {
                throw new ArgumentNullException("gameroom");
            }

            if (!this.customGamerooms.ContainsKey(gameroom.Id)) {
                return new DefaultActionResult(false, ServerErrorMessages.AttemptToCloseAutomatedGameroom);
            }
            CloseGameroom(gameroom);
            return DefaultActionResult.Success;
        }

        private void CloseGameroom(Gameroom gameroom) {
            this.CloseUserRoom(gameroom);

            // The automated map is tried only when the custom map had no entry with this id.
            bool result = customGamerooms.Remove(gameroom.Id);
            if (!result) {
                automatedGamerooms.Remove(gameroom.Id);
            }
        }

        #endregion

        #region Chatroom operations

        internal IActionResult TryCloseChatroom(Chatroom chat) {
            if (chat == null) {
                throw new ArgumentNullException("chat");
            }

            // Chatrooms created by a gameroom cannot be closed here and are refused with
            // CannotCloseGameroomCreatedChat.
            if (chat.IsCreatedByGameroom()) {
                return new DefaultActionResult(false, ServerErrorMessages.CannotCloseGameroomCreatedChat);
            }

            this.CloseUserRoom(chat);
            chatrooms.Remove(chat.Id);
            return DefaultActionResult.Success;
        }

        #endregion

        /// <summary>
        /// Order matters. UserRoomClosing is raised while the room is still open and full. Members
        /// are then disconnected with the reason "Room is closing" while State is Closing.
        /// UserRoomClosed follows once State is Closed, and the room's own handlers are cleared
        /// last.
        /// </summary>
        private void CloseUserRoom(UserRoom room) {
            var args = new UserRoomEventArgs(room);
            this.OnUserRoomClosing(args);
            room.State = UserRoomState.Closing;
            foreach (var user in room) {
                room.DisconnectUser(user, "Room is closing");
            }

            room.State = UserRoomState.Closed;
            this.OnUserRoomClosed(new UserRoomEventArgs(room));
            room.UnsubscribeEventHandlers();
        }
    }
}
