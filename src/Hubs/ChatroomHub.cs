/*
 * SignalR hub, exposed to clients as "chat" and limited to the chat roles. It hands room creation,
 * joining and leaving to Lobby and HubHelper, and pushes chat text, invitations and whispers to
 * clients by connection id or group.
 */
namespace CGWeb.Hubs {
    using System;
    using CGWeb.Services;
    using Microsoft.AspNet.SignalR;
    using Microsoft.AspNet.SignalR.Hubs;

    [HubName("chat")]
    [Authorize(Roles = RoleManager.ChatHubRoles, RequireOutgoing = true)]
    public class ChatroomHub : Hub {
        public IActionResult<Chatroom> TryCreateChatroom(string name) {
            var user = Context.User as User;
            var result = Lobby.Instance.TryCreateChatroom(user, name);
            return result;
        }

        /// <summary>
        /// Each name is looked up among logged-on users. Unknown names are skipped without error,
        /// and FindUserByName throws on a null or empty name.
        /// </summary>
        public void InviteToChat(string chatId, params string[] usernames) {
            var user = Context.User as User;
            foreach (string username in usernames) {
                var guest = Lobby.Instance.FindUserByName(username);
                if (guest != null) {
                    Clients.Client(guest.ConnectionId).invitedToChat(chatId, user);
                }
            }
        }

        public IActionResult<UserRoom> TryJoinChatroom(string roomId) {
            var chat = Lobby.Instance.FindChatroom(roomId);
            var user = Context.User as User;
            return HubHelper.JoinRoom(user, chat);
        }

        public void LeaveChatroom(string roomId) {
            var chat = Lobby.Instance.FindChatroom(roomId);
            HubHelper.LeaveRoom(Context.User as User, chat, "User request");
        }

        public void SendMessage(string roomId, string text) {
            var user = Context.User as User;
            var room = Lobby.Instance.FindChatroom(roomId);
            // A message is sent only when the room exists and the sender is in it; otherwise it is
            // dropped with no reply.
            if (room != null && room.Contains(user)) {
                string messageText;
                // The System user's text goes through the system format, which is not given the
                // sender.
                if (user == User.System) {
                    messageText = ServiceManager.MessageCenter.FormatSystem(DateTime.UtcNow, user.TimeZone, text);
                } else {
                    messageText = ServiceManager.MessageCenter.FormatCommon(user, DateTime.UtcNow, user.TimeZone, text);
                }

                Clients.Group(roomId).messageReceived(roomId, messageText);
            }
        }

        /// <summary>
        /// Only the recipient's connection gets the formatted text, and an unknown name drops the
        /// whisper.
        /// </summary>
        public void Whisper(string username, string text) {
            var user = Context.User as User;
            var otherUser = Lobby.Instance.FindUserByName(username);
            if (otherUser != null) {
                string message = ServiceManager.MessageCenter.FormatWhisper(user, DateTime.UtcNow, user.TimeZone, text);
                Clients.Client(otherUser.ConnectionId).whispered(message);
            }
        }
    }
}
