/*
 * Chat room of the lobby. A user's chatrooms are found by scanning every chatroom the lobby holds
 * and copying the matches into an array, so later changes to rooms don't alter the returned set.
 */
namespace CGWeb {
    using System.Collections.Generic;
    using System.Linq;

    public class Chatroom : UserRoom {
        public Chatroom(string name) : base(name) {
        }

        public static IEnumerable<Chatroom> GetChatroomsOfUser(User user) {
            return Lobby.Instance.GetChatrooms().Where(chatroom => chatroom.Contains(user)).ToArray();
        }

        /// <summary>
        /// A gameroom's own chat is named with ServerSettings.GameroomCreatedChatNameEnding.
        /// </summary>
        public bool IsCreatedByGameroom() {
            // The comparison is ordinal, so a name that ends with a different-case form of the
            // ending doesn't count.
            return this.Name.EndsWith(ServerSettings.GameroomCreatedChatNameEnding, System.StringComparison.Ordinal);
        }
    }
}
