namespace CGWeb {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using CGWeb.Hubs;
    using Newtonsoft.Json;

    /// <summary>
    /// A room of users. Enumerating it gives a snapshot, so users may leave while it is enumerated.
    /// In JSON it is an object, not the list of its users.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class UserRoom : ObservableRoom, IEnumerable<User> {
        private readonly List<User> users = new List<User>();

        protected UserRoom(string name) {
            this.Id = Guid.NewGuid().ToString("N");
            this.Name = name;
            this.State = UserRoomState.Open;
        }

        [JsonProperty]
        public string Id {
            get;
            private set;
        }

        [JsonProperty]
        public string Name {
            get;
            private set;
        }

        public UserRoomState State {
            get;
            internal set;
        }

        public bool IsActive {
            get { return this.State == UserRoomState.Open; }
        }

        public int Count {
            get {
                lock (this.users) {
                    return this.users.Count;
                }
            }
        }

        public bool IsEmpty {
            get { return this.Count == 0; }
        }

        public bool Contains(User user) {
            lock (this.users) {
                return this.users.Contains(user);
            }
        }

        /// <summary>
        /// Adds the user and raises UserJoined, unless the room refuses the user.
        /// </summary>
        public IActionResult TryConnectUser(User user) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }

            lock (this.users) {
                var refusal = this.Refuse(user);
                if (refusal != null) {
                    return new DefaultActionResult(false, refusal);
                }

                this.users.Add(user);
                this.OnConnected(user);
            }

            this.OnUserJoined(new UserEventArgs(user));
            return DefaultActionResult.Success;
        }

        public void DisconnectUser(User user) {
            this.DisconnectUser(user, string.Empty);
        }

        /// <summary>
        /// Removes the user and raises UserLeft with the reason; a user not in the room is ignored.
        /// </summary>
        public void DisconnectUser(User user, string reason) {
            lock (this.users) {
                if (!this.users.Remove(user)) {
                    return;
                }

                this.OnDisconnected(user);
            }

            this.OnUserLeft(new UserLeftEventArgs(user, reason));
        }

        /// <summary>
        /// The reason the user may not join, or null. Called under the room's lock.
        /// </summary>
        protected virtual string Refuse(User user) {
            if (!this.IsActive) {
                return ServerErrorMessages.RoomIsNotOpen;
            }

            if (!user.IsLoggedOn) {
                return ServerErrorMessages.NotLoggedIn;
            }

            return this.users.Contains(user) ? ServerErrorMessages.AlreadyInRoom : null;
        }

        protected virtual void OnConnected(User user) {
        }

        protected virtual void OnDisconnected(User user) {
        }

        public UserRoomInfo ToUserRoomInfo() {
            return new UserRoomInfo(this);
        }

        public IEnumerator<User> GetEnumerator() {
            lock (this.users) {
                return this.users.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }
}
