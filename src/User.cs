/*
 * Principal and identity of one lobby user, holding its name, role, state, time zone and
 * connection id. Room lookups, log-on and log-off forward to Gameroom, Chatroom, Lobby and
 * HubHelper. IsLoggedOn follows ConnectionState, which only this assembly can set. Two shared
 * instances stand for the system and for an unknown user, and they have no Entity.
 */
namespace CGWeb {
    using System;
    using System.Collections.Generic;
    using System.Security.Principal;
    using CGWeb.Hubs;
    using CGWeb.Services;
    using Newtonsoft.Json;

    /// <summary>
    /// A player or chatter of the lobby: the request's principal and its own identity. Only Name
    /// and PlayerState are shown in JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class User : IPrincipal, IIdentity {
        /// <summary>
        /// The system user holds the Admin role.
        /// </summary>
        private static readonly User system = new User("System", RoleManager.Admin);

        private static readonly User none = new User(string.Empty, RoleManager.Empty);

        private readonly string role;

        /// <summary>
        /// This is the only public constructor. The name comes from the entity, so a null entity
        /// throws.
        /// </summary>
        public User(IIdentifiable entity, string role) : this(entity.Name, role) {
            this.Entity = entity;
        }

        private User(string name, string role) {
            this.Name = name;
            this.role = role;
            this.PlayerState = PlayerState.Available;
            // MinValue lets CanCreateRoom give true for a new user until a room is created.
            this.LastRoomCreated = DateTime.MinValue;
        }

        public static User System {
            get { return system; }
        }

        /// <summary>
        /// The principal of a request whose user is unknown; never authenticated.
        /// </summary>
        public static User None {
            get { return none; }
        }

        public IIdentifiable Entity {
            get;
            private set;
        }

        [JsonProperty]
        public string Name {
            get;
            private set;
        }

        public string ConnectionId {
            get;
            set;
        }

        /// <summary>
        /// The user's offset from UTC, in hours.
        /// </summary>
        public int TimeZone {
            get;
            set;
        }

        [JsonProperty]
        public PlayerState PlayerState {
            get;
            set;
        }

        public ConnectionState ConnectionState {
            get;
            internal set;
        }

        public bool IsLoggedOn {
            get { return this.ConnectionState == ConnectionState.Online; }
        }

        public bool IsAuthenticated {
            get;
            set;
        }

        public string AuthenticationType {
            get { return "CGWeb"; }
        }

        public IIdentity Identity {
            get { return this; }
        }

        public DateTime LastRoomCreated {
            get;
            internal set;
        }

        public bool IsInRole(string role) {
            // This is an exact, case-sensitive match against the single role given at
            // construction, so a user is in one role only.
            return this.role == role;
        }

        public bool CanCreateRoom() {
            // For example, with an interval of 30 seconds, a room created 20 seconds ago gives
            // false, and one created 30 or more seconds ago gives true.
            return DateTime.UtcNow - this.LastRoomCreated >= ServiceManager.Settings.RoomCreationInterval;
        }

        public Gameroom GetGameroom() {
            return Gameroom.GetGameroomOfUser(this);
        }

        public IEnumerable<Chatroom> GetChatrooms() {
            // This scans every lobby chatroom on each call, and the result is a snapshot.
            return Chatroom.GetChatroomsOfUser(this);
        }

        public IActionResult LogOn() {
            return Lobby.Instance.TryLogOnUser(this);
        }

        public void LogOff() {
            Lobby.Instance.LogOffUser(this);
        }

        public void SetUserConnectionId(string connectionId) {
            HubHelper.SetUserConnectionId(this, connectionId);
        }
    }
}
