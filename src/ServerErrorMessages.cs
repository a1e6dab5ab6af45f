/*
 * Fixed reasons given in failed action results. Being constants, their values are compiled into
 * each caller, so changing one requires rebuilding callers in other assemblies.
 */
namespace CGWeb {
    /// <summary>
    /// The reasons that failed action results give to clients.
    /// </summary>
    public static class ServerErrorMessages {
        public const string NoGameActivator = "No game is registered under that name";
        public const string RoomNotFound = "Room not found";
        public const string DuplicateNameOrId = "A user with that name or id is already logged on";
        public const string NotLoggedIn = "User is not logged on";
        public const string AttemptToCreateRoomTooSoon = "Another room cannot be created so soon";
        public const string AttemptToCloseAutomatedGameroom = "Automated gamerooms cannot be closed";
        public const string CannotCloseGameroomCreatedChat = "A gameroom's own chatroom cannot be closed";
        public const string RoomIsNotOpen = "Room is not open";
        /// <summary>
        /// UserRoom's base check returns this one, but Gameroom checks AlreadyInGameroom first, so
        /// a gameroom member never gets AlreadyInRoom from a gameroom.
        /// </summary>
        public const string AlreadyInRoom = "User is already in the room";
        public const string AlreadyInGameroom = "User is already in a gameroom";
        public const string GameAlreadyStarted = "Game has already started";
        public const string RoomIsFull = "Room is full";
    }
}
