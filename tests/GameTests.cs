/*
 * Plays a custom Dice room from creation to closing and checks the matchmaking of queued players.
 * Rooms are created with a JSON settings string whose RequiredPlayers sets the room size. Lobby
 * watchers, invitees and members each learn of changes through the messages their polls collect.
 */
namespace CGWeb.Tests {
    using System.Linq;
    using System.Threading;
    using Newtonsoft.Json.Linq;
    using Xunit;

    public class GameTests {
        private const string TwoPlayers = "{\"RequiredPlayers\":2}";

        [Fact]
        public void CustomGameIsCreatedJoinedStartedPlayedAndClosed() {
            var watcher = new Client();
            var alice = new Client();
            var bob = new Client();
            var carol = new Client();
            watcher.Connect("lobby");
            alice.Connect("games");
            bob.Connect("games");
            carol.Connect("games");

            // No activator is found for Chess, so the room is refused.
            Assert.Equal(ServerErrorMessages.NoGameActivator, (string)alice.Invoke("games", "TryCreateCustomGameroom", "table", "Chess", TwoPlayers)["Reason"]);
            var created = alice.Invoke("games", "TryCreateCustomGameroom", "table", "Dice", TwoPlayers)["Data"];
            var roomId = (string)created["Id"];
            Assert.Equal(alice.Name, (string)created["Owner"]["Name"]);
            Assert.Contains(watcher.Received("customGameCreated"), args => (string)args[0]["Id"] == roomId);

            // The name array is wrapped so that params passes it as one argument. Passed bare, the
            // string[] would itself become the params array and send a lone string.
            alice.Invoke("games", "InviteToGameroom", new object[] { new[] { bob.Name } });
            Assert.Equal(roomId, (string)bob.Received("invitedToGame").Single()[0]);
            Assert.True((bool)bob.Invoke("games", "TryJoinGameroom", roomId)["HasSucceeded"]);
            Assert.Equal(bob.Name, (string)alice.Received("userJoined").Single()[1]["Name"]);
            // A RequiredPlayers of 2 caps the room, which alice and bob already fill.
            Assert.Equal(ServerErrorMessages.RoomIsFull, (string)carol.Invoke("games", "TryJoinGameroom", roomId)["Reason"]);

            // Alice owns the room, not bob, and his kick has no effect: alice hears no userLeft.
            bob.Invoke("games", "KickPlayer", alice.Name, "mine");
            Assert.Empty(alice.Received("userLeft"));
            alice.Invoke("games", "KickPlayer", bob.Name, "full");
            Assert.Equal("Kicked: full", (string)bob.Received("userLeft").Single()[2]);
            Assert.Null(bob.User.GetGameroom());
            bob.Invoke("games", "TryJoinGameroom", roomId);

            alice.Invoke("dice", "Ready");
            // Only alice is ready, so the start is refused until bob is ready too.
            Assert.False((bool)alice.Invoke("games", "TryStartGame")["HasSucceeded"]);
            bob.Invoke("dice", "Ready");
            Assert.True((bool)alice.Invoke("games", "TryStartGame")["HasSucceeded"]);
            Assert.Equal(PlayerState.Playing, bob.User.PlayerState);
            Assert.Equal(ServerErrorMessages.GameAlreadyStarted, (string)carol.Invoke("games", "TryJoinGameroom", roomId)["Reason"]);

            alice.Invoke("dice", "Roll");
            // Alice's second roll produces no rolled message: only her first roll and then bob's
            // appear.
            alice.Invoke("dice", "Roll");
            bob.Invoke("dice", "Roll");
            Assert.Equal(new[] { alice.Name, bob.Name }, bob.Received("rolled").Select(args => (string)args[0]));
            // No further calls are made, so the game ends on its own; this waits up to 30 × 500
            // ms, fifteen seconds, for it.
            for (int i = 0; i < 30 && alice.Received("gameEnded").Length == 0; i++) {
                Thread.Sleep(500);
            }

            foreach (var player in new[] { alice, bob }) {
                Assert.Single(player.Received("gameStarting"));
                Assert.Single(player.Received("gameEnded"));
            }

            alice.Invoke("games", "LeaveGameroom");
            bob.Invoke("games", "LeaveGameroom");
            Assert.Null(Lobby.Instance.FindGameroom(roomId));
            Assert.Contains(watcher.Received("customGameClosed"), args => (string)args[0]["Id"] == roomId);
        }

        [Fact]
        public void QueuedPlayersOfOneModeShareARoomThatStartsWhenFull() {
            var alice = new Client();
            var bob = new Client();
            var carol = new Client();
            alice.Connect("games");
            bob.Connect("games");
            carol.Connect("games");

            Assert.True((bool)alice.Invoke("games", "TryQueueForGame", "Dice", TwoPlayers)["HasSucceeded"]);
            // Carol asks for three players, so she gets a room of her own instead of alice's
            // two-player one.
            carol.Invoke("games", "TryQueueForGame", "Dice", "{\"RequiredPlayers\":3}");
            Assert.Equal(PlayerState.Queued, alice.User.PlayerState);
            Assert.NotSame(alice.User.GetGameroom(), carol.User.GetGameroom());

            // Bob names the game DiceGame rather than Dice, with the same size, yet lands in
            // alice's room, which starts at once because it is now full.
            bob.Invoke("games", "TryQueueForGame", "DiceGame", TwoPlayers);
            Assert.Same(alice.User.GetGameroom(), bob.User.GetGameroom());
            Assert.True(alice.User.GetGameroom().HasStarted);
            Assert.Equal(PlayerState.Playing, alice.User.PlayerState);
            Assert.Single(alice.Received("gameStarting"));
            Assert.Single(bob.Received("gameStarting"));
            Assert.Empty(carol.Received("gameStarting"));

            // Leaving a queued room returns carol to Available.
            carol.Invoke("games", "LeaveGameroom");
            Assert.Null(carol.User.GetGameroom());
            Assert.Equal(PlayerState.Available, carol.User.PlayerState);
        }
    }
}
