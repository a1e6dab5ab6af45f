/*
 * Room that adds a game's lifecycle to UserRoom. Joining is refused when the user is already in a
 * gameroom, the game has begun or the room is full. Each joiner gets a false ready flag and
 * InGameroom state, and leaving clears both. A static map from user to room backs
 * GetGameroomOfUser across all rooms. TryStartGame moves players to Playing and starts the game,
 * the game's Ended event moves them back to InGameroom, and each step raises this room's matching
 * event.
 */
namespace CGWeb {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using CGWeb.Games;
    using Newtonsoft.Json;

    /// <summary>
    /// A room that plays one game, made by a user (custom) or by match making (automated). A user
    /// is in one gameroom at most.
    /// </summary>
    public class Gameroom : UserRoom {
        /// <summary>
        /// Shared by all gamerooms. OnConnected adds the entry and OnDisconnected removes it.
        /// </summary>
        private static readonly ConcurrentDictionary<User, Gameroom> userToGameroom = new ConcurrentDictionary<User, Gameroom>();

        public Gameroom(string name, Game game) : base(name) {
            this.Game = game;
            this.PlayersReadyStates = new ConcurrentDictionary<User, bool>();
            // This subscription lets OnGameEnded reset player states when the game's own code
            // calls End.
            game.Ended += this.OnGameEnded;
        }

        public event EventHandler GameStarting;

        public event EventHandler GameEnded;

        [JsonProperty]
        public Game Game {
            get;
            private set;
        }

        /// <summary>
        /// The first user to join: the creator of a custom room.
        /// </summary>
        [JsonProperty]
        public User Owner {
            get;
            private set;
        }

        [JsonProperty]
        public bool HasStarted {
            // This is true while the game runs and also after it has ended, so an ended room still
            // refuses joins and TryStartGame never starts it again.
            get { return this.Game.State != GameState.NotStarted; }
        }

        /// <summary>
        /// Set to false on join and removed on leave. A hub sets the caller's flag to true, and it
        /// is a concurrent dictionary, so hubs write it without the room's lock.
        /// </summary>
        public IDictionary<User, bool> PlayersReadyStates {
            get;
            private set;
        }

        public static Gameroom GetGameroomOfUser(User user) {
            Gameroom gameroom;
            // Gives null when the user is in no gameroom.
            userToGameroom.TryGetValue(user, out gameroom);
            return gameroom;
        }

        /// <summary>
        /// Starts the game of a full room whose players are all ready, and raises GameStarting.
        /// </summary>
        public bool TryStartGame() {
            // Locking on the game lets only one of several concurrent callers start it, because
            // each later caller sees HasStarted and gets false.
            lock (this.Game) {
                // For example, with RequiredPlayers 2, a room of two ready players starts, while a
                // single player, or two with one not ready, gives false.
                if (!this.IsActive || this.HasStarted || this.Count < this.Game.RequiredPlayers ||
                    this.Any(player => !this.IsReady(player))) {
                    return false;
                }

                foreach (var player in this) {
                    player.PlayerState = PlayerState.Playing;
                }

                this.Game.Start();
            }

            // The event is raised after the lock is released, so handlers don't run while holding
            // the game's lock.
            var handler = this.GameStarting;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }

            return true;
        }

        protected override string Refuse(User user) {
            // The checks run in this order, so a user already in this very room gets
            // AlreadyInGameroom rather than AlreadyInRoom. A full room reports RoomIsFull before
            // the base checks of open state and log-on.
            if (GetGameroomOfUser(user) != null) {
                return ServerErrorMessages.AlreadyInGameroom;
            }

            if (this.HasStarted) {
                return ServerErrorMessages.GameAlreadyStarted;
            }

            // TryConnectUser calls Refuse under the room's user lock, so two joiners can't both
            // take the last seat.
            if (this.Count >= this.Game.RequiredPlayers) {
                return ServerErrorMessages.RoomIsFull;
            }

            return base.Refuse(user);
        }

        protected override void OnConnected(User user) {
            userToGameroom[user] = this;
            this.PlayersReadyStates[user] = false;
            user.PlayerState = PlayerState.InGameroom;
            // Only the first joiner becomes owner, and Owner is not cleared when that user leaves.
            if (this.Owner == null) {
                this.Owner = user;
            }
        }

        protected override void OnDisconnected(User user) {
            Gameroom gameroom;
            userToGameroom.TryRemove(user, out gameroom);
            this.PlayersReadyStates.Remove(user);
            // The leaving user becomes Available even while the game is running.
            user.PlayerState = PlayerState.Available;
        }

        private bool IsReady(User user) {
            bool ready;
            // A user with no entry counts as not ready.
            return this.PlayersReadyStates.TryGetValue(user, out ready) && ready;
        }

        /// <summary>
        /// This runs on the thread that called the game's End. The game stays Ended, so players
        /// return to InGameroom but the room can't start again.
        /// </summary>
        private void OnGameEnded(object source, EventArgs args) {
            foreach (var player in this) {
                player.PlayerState = PlayerState.InGameroom;
            }

            var handler = this.GameEnded;
            if (handler != null) {
                handler(this, args);
            }
        }
    }
}
