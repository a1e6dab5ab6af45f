/*
 * SignalR hub named "lobby" that pushes lobby events to every connected client and answers
 * clients' polls for user, chatroom and gameroom data. Init subscribes static handlers to the
 * Lobby singleton's events, and each handler forwards through the shared lobby hub context to all
 * clients. Poll methods read the caller's User from the hub context or look things up in Lobby.
 * SendSystemNotification is for server code and sends one formatted system message to one user's
 * connection.
 */
using System.Linq;
using CGWeb.Games;
using CGWeb.Services;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace CGWeb.Hubs
{
    [HubName("lobby")]
    [Authorize(RequireOutgoing = true, Roles = RoleManager.Empty, Users = "")]
    public class LobbyHub : Hub
    {
        /// <summary>
        /// Must run once: each call attaches the handlers again, and every event would then be sent
        /// once per subscription.
        /// </summary>
        internal static void Init()
        {
            Lobby.Instance.UserJoined += NotifyUserJoined;
            Lobby.Instance.UserLeft += NotifyUserLeft;
            Lobby.Instance.CustomGameCreated += NotifyCustomGameCreated;
            Lobby.Instance.UserRoomClosed += NotifyUserRoomClosed;
        }

        private static void NotifyUserLeft(object source, UserLeftEventArgs args)
        {
            HubHelper.LobbyHubContext.Clients.All.userLoggedOut(args.User);
        }

        private static void NotifyUserJoined(object source, UserEventArgs args)
        {
            HubHelper.LobbyHubContext.Clients.All.userLoggedIn(args.User);
        }

        private static void NotifyCustomGameCreated(object source, UserRoomEventArgs args)
        {
            HubHelper.LobbyHubContext.Clients.All.customGameCreated(args.UserRoom);
        }

        private static void NotifyUserRoomClosed(object source, UserRoomEventArgs args)
        {
            var gameroom = args.UserRoom as Gameroom;
            // Only closed rooms that are Gamerooms are announced; other UserRoom kinds are ignored
            // here.
            if (gameroom == null) return;
            HubHelper.LobbyHubContext.Clients.All.customGameClosed(args.UserRoom);
        }

        // client
        public UserRoomInfo PollGameroomInfo()
        {
            // Uses the caller's principal, which CGWebModule set to a User, and wraps its gameroom
            // for the client.
            return (Context.User as User).GetGameroom().ToUserRoomInfo();
        }

        public UserRoomInfo PollChatroomInfo(string chatroomId)
        {
            return Lobby.Instance.FindChatroom(chatroomId).ToUserRoomInfo();
        }
        /// <summary>
        /// Overload without an id: returns info for every chatroom the caller is in; the query is
        /// lazy and runs when the result is enumerated for serialization.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserRoomInfo> PollChatroomInfo()
        {
            var ret = from room in (Context.User as User).GetChatrooms() select room.ToUserRoomInfo();
            return ret;
        }

        /// <summary>
        /// With a name, looks the user up in the lobby; the overload without one returns the
        /// caller.
        /// </summary>
        public User PollUserInfo(string username)
        {
            return Lobby.Instance.FindUserByName(username);
        }
        public User PollUserInfo()
        {
            return Context.User as User;
        }

        public System.Collections.Generic.IEnumerable<Gameroom> FilterGamerooms(GameFilter filter)
        {
            return Lobby.Instance.FilterGamerooms(filter);
        }

        // server
        public static void SendSystemNotification(string message, User user)
        {
            // The UTC time and the user's time zone are passed along, but
            // DefaultMessageCenter.FormatSystem uses neither and only appends a newline.
            var messageCenter = ServiceManager.MessageCenter;
            var msg = messageCenter.FormatSystem(System.DateTime.UtcNow, user.TimeZone, message);
            // Goes only to the user's current connection, through the client-side whispered
            // callback.
            HubHelper.LobbyHubContext.Clients.Client(user.ConnectionId).whispered(msg);
        }
    }
}
