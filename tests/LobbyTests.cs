/*
 * Covers lobby-wide behaviour: logging on and off, authentication by forms cookie or query string,
 * role and game checks on hub calls, the lobby's info and filter queries, system notifications,
 * and the service registry. Several hub calls are made without connecting first, with an empty
 * connection id.
 */
namespace CGWeb.Tests {
    using System.Linq;
    using System.Web;
    using System.Web.Security;
    using CGWeb.Hubs;
    using CGWeb.Services;
    using Example;
    using Newtonsoft.Json.Linq;
    using Xunit;

    public class LobbyTests {
        [Fact]
        public void LogOnRefusesDuplicateNamesAndLogOffLeavesEveryRoom() {
            var watcher = new Client();
            watcher.Connect("lobby");
            var alice = new Client();
            var bob = new Client();
            // A second user under alice's name cannot log on while she is logged on.
            var duplicate = new User(new Player(alice.Name), RoleManager.Player).LogOn();
            Assert.False(duplicate.HasSucceeded);
            Assert.Equal(ServerErrorMessages.DuplicateNameOrId, duplicate.Reason);
            Assert.Contains(watcher.Received("userLoggedIn"), args => (string)args[0]["Name"] == alice.Name);

            var chatId = (string)bob.Invoke("chat", "TryCreateChatroom", "talk")["Data"]["Id"];
            Assert.True((bool)alice.Invoke("chat", "TryJoinChatroom", chatId)["HasSucceeded"]);
            var gameroomId = (string)alice.Invoke("games", "TryCreateCustomGameroom", "table", "Dice", "{\"RequiredPlayers\":2}")["Data"]["Id"];
            // Logging off removes alice from the lobby and from the chatroom she joined, and the
            // gameroom she created is closed, as the asserts below show.
            alice.User.LogOff();

            Assert.Null(Lobby.Instance.FindUserByName(alice.Name));
            Assert.Contains(watcher.Received("userLoggedOut"), args => (string)args[0]["Name"] == alice.Name);
            Assert.DoesNotContain(alice.User, Lobby.Instance.FindChatroom(chatId));
            Assert.Null(alice.User.GetGameroom());
            Assert.Null(Lobby.Instance.FindGameroom(gameroomId));
        }

        [Fact]
        public void AuthenticatorFindsTheUserOfCookieFormOrQuery() {
            var alice = new Client();
            var authenticator = new DefaultAuthenticator();
            // What an ASP.NET host sets for its application, which FormsAuthentication reads.
            System.AppDomain.CurrentDomain.SetData(".appVPath", "/");
            System.AppDomain.CurrentDomain.SetData(".appPath", System.AppDomain.CurrentDomain.BaseDirectory);
            var request = new HttpRequest(string.Empty, "http://localhost/", string.Empty);
            // With no cookie and no query, no user is found.
            Assert.Null(authenticator.Authenticate(new CGWebRequest(request)));
            var ticket = new FormsAuthenticationTicket(alice.Name, false, 10);
            // A valid encrypted ticket for alice's name resolves to the very same User object that
            // the lobby holds.
            request.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)));
            Assert.Same(alice.User, authenticator.Authenticate(new CGWebRequest(request)));
            var expired = new FormsAuthenticationTicket(1, alice.Name, System.DateTime.Now.AddMinutes(-20), System.DateTime.Now.AddMinutes(-10), false, string.Empty);
            // An expired ticket, an empty value and values that do not decrypt all give null
            // rather than an exception.
            foreach (var value in new[] { FormsAuthentication.Encrypt(expired), string.Empty, "garbage", "AAAA" }) {
                var cookieRequest = new HttpRequest(string.Empty, "http://localhost/", string.Empty);
                cookieRequest.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, value));
                Assert.Null(authenticator.Authenticate(new CGWebRequest(cookieRequest)));
            }
            // The user name may also come from the username or user query field; an unknown name
            // gives null.
            Assert.Same(alice.User, authenticator.Authenticate(new CGWebRequest(new HttpRequest(string.Empty, "http://localhost/", "username=" + alice.Name))));
            Assert.Same(alice.User, authenticator.Authenticate(new CGWebRequest(new HttpRequest(string.Empty, "http://localhost/", "user=" + alice.Name))));
            Assert.Null(authenticator.Authenticate(new CGWebRequest(new HttpRequest(string.Empty, "http://localhost/", "user=nobody"))));

            JToken result;
            // Requests made as User.None are refused with 403 on every one of these hubs.
            foreach (var hub in new[] { "lobby", "chat", "games" }) {
                Assert.Equal(403, Client.Request(User.None, "action=connect&hub=" + hub, out result));
            }
        }

        [Fact]
        public void RolesAndGamesAuthorizeTheHubs() {
            var chatter = new Client(RoleManager.Chatter);
            var player = new Client();
            // The Chatter role may use the chat hub but is refused both connecting to and invoking
            // on the games hub.
            Assert.True((bool)chatter.Invoke("chat", "TryCreateChatroom", "chatters")["HasSucceeded"]);
            Assert.Equal(403, chatter.Status("connect", "games"));
            Assert.Equal(403, chatter.Status("invoke", "games", "LeaveGameroom"));

            // The dice hub answers 403 until the player is in a Dice room. After the room is made
            // the same call passes, while an unknown method or an unknown hub gives 400.
            Assert.Equal(403, player.Status("invoke", "dice", "Ready"));
            player.Invoke("games", "TryCreateCustomGameroom", "table", "DiceGame", "{\"RequiredPlayers\":2}");
            Assert.Equal(200, player.Status("invoke", "dice", "Ready"));
            Assert.Equal(400, player.Status("invoke", "dice", "Jump"));
            Assert.Equal(400, player.Status("invoke", "casino", "Ready"));
        }

        [Fact]
        public void LobbyQueriesDescribeUsersAndRooms() {
            var alice = new Client();
            var bob = new Client();
            // With no name, PollUserInfo describes the caller; with a name, it describes that
            // user.
            Assert.Equal(alice.Name, (string)alice.Invoke("lobby", "PollUserInfo")["Name"]);
            Assert.Equal("Available", (string)alice.Invoke("lobby", "PollUserInfo", bob.Name)["PlayerState"]);

            var chatId = (string)alice.Invoke("chat", "TryCreateChatroom", "talk")["Data"]["Id"];
            var chat = alice.Invoke("lobby", "PollChatroomInfo", chatId);
            Assert.Equal("talk", (string)chat["Room"]["Name"]);
            Assert.Equal(alice.Name, (string)chat["Users"][0]["Name"]);
            // Without an id, the answer is a list of rooms whose first entry is the one alice just
            // made.
            Assert.Equal(chatId, (string)alice.Invoke("lobby", "PollChatroomInfo")[0]["Room"]["Id"]);

            bob.Invoke("games", "TryCreateCustomGameroom", "table", "Dice", "{\"RequiredPlayers\":3}");
            var gameroom = bob.Invoke("lobby", "PollGameroomInfo");
            // The room was created as Dice but reports the game's full name, DiceGame.
            Assert.Equal("DiceGame", (string)gameroom["Room"]["Game"]["Name"]);
            Assert.Equal(bob.Name, (string)gameroom["Room"]["Owner"]["Name"]);
            // The owner's state is InGameroom while the game has not started.
            Assert.Equal("InGameroom", (string)gameroom["Users"][0]["PlayerState"]);

            // OwnerName is only the first four characters of bob's name, "user" under Client's
            // naming, so owner matching accepts a partial name. Together with the game and size
            // filters, it narrows the result to this single room.
            var found = alice.Invoke("lobby", "FilterGamerooms", new { GameName = "DiceGame", RequiredPlayers = 3, OwnerName = bob.Name.Substring(0, 4) });
            Assert.Equal(gameroom["Room"]["Id"], found.Single()["Id"]);
            // Each given filter must match: the exact owner with a size of 4 finds nothing.
            Assert.Empty(alice.Invoke("lobby", "FilterGamerooms", new { OwnerName = bob.Name, RequiredPlayers = 4 }));
            // With no filters set, the result includes this room.
            Assert.Contains(alice.Invoke("lobby", "FilterGamerooms", new { }), room => (string)room["Id"] == (string)gameroom["Room"]["Id"]);
        }

        [Fact]
        public void SystemNotificationWhispersToOneUser() {
            var alice = new Client();
            var bob = new Client();
            alice.Connect("lobby");
            bob.Connect("lobby");
            LobbyHub.SendSystemNotification("maintenance", alice.User);
            // The notification text arrives as sent plus a newline, without the name and time
            // prefix that a chat whisper carries.
            Assert.Equal("maintenance" + System.Environment.NewLine, (string)alice.Received("whispered").Single()[0]);
            Assert.Empty(bob.Received("whispered"));
        }

        [Fact]
        public void ServicesAreReplacedAndGamesResolved() {
            var center = new DefaultMessageCenter();
            var authenticator = new DefaultAuthenticator();
            // Registering a factory replaces the service, so the getters return exactly these
            // instances.
            ServiceManager.RegisterService<IMessageCenter>(() => center);
            ServiceManager.RegisterService<IAuthenticator>(() => authenticator);
            Assert.Same(center, ServiceManager.MessageCenter);
            Assert.Same(authenticator, ServiceManager.Authenticator);

            Assert.Equal(typeof(DiceHub), ServiceManager.ResolveGame("DiceGame").GameHubType);
            // Dice and DiceGame resolve to one game, and an unknown name gives null.
            Assert.Same(ServiceManager.ResolveGame("DiceGame"), ServiceManager.ResolveGame("Dice"));
            Assert.Null(ServiceManager.ResolveGame("Chess"));
        }
    }
}
