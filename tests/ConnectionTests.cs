/*
 * Covers connection lifetimes. A user who opens a new connection keeps receiving game messages on
 * it, while the old connection is told it was invalidated. A disconnect logs a user off after the
 * disconnect interval unless a reconnect comes first. The second test registers the site's
 * pipeline module by reflection and shortens both its timer and the interval, so the logoff
 * happens within seconds.
 */
namespace CGWeb.Tests {
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using CGWeb.Services;
    using Microsoft.AspNet.SignalR;
    using Microsoft.AspNet.SignalR.Hubs;
    using Newtonsoft.Json.Linq;
    using Xunit;

    public class ConnectionTests {
        [Fact]
        public void NewConnectionMovesGroupsAndInvalidatesTheOldOne() {
            var alice = new Client();
            var bob = new Client();
            var old = alice.Connect("games");
            bob.Connect("games");
            var roomId = (string)alice.Invoke("games", "TryCreateCustomGameroom", "table", "Dice", "{\"RequiredPlayers\":2}")["Data"]["Id"];
            bob.Invoke("games", "TryJoinGameroom", roomId);
            alice.Invoke("dice", "Ready");
            bob.Invoke("dice", "Ready");
            alice.Invoke("games", "TryStartGame");

            // Without an id, the next connect is given a new connection instead of reusing the old
            // one.
            alice.ConnectionId = null;
            alice.Connect("lobby");
            JToken result;
            var oldMessages = new System.Collections.Generic.List<JObject>();
            Client.Request(alice.User, "action=poll&connectionId=" + old, out result, oldMessages);
            Assert.Contains(oldMessages, message => (string)message["Method"] == "invalidatedConnection");

            // Alice's rolled message arrives on the new connection, so her game group membership
            // moved with her.
            bob.Invoke("dice", "Roll");
            Assert.Equal(bob.Name, (string)alice.Received("rolled").Single()[0]);
        }

        [Fact]
        public void DisconnectedUserIsLoggedOffUnlessReconnected() {
            var alice = new Client();
            var bob = new Client();
            var module = (HubPipelineModule)Activator.CreateInstance(typeof(ServiceManager).Assembly.GetType("CGWeb.Hubs.CGWebHubPipelineModule"), true);
            var timer = (System.Timers.Timer)module.GetType().GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
            GlobalHost.HubPipeline.AddModule(module);
            var settings = ServiceManager.Settings;
            // Only the disconnect interval is cut, to 300 ms; the creation interval is carried
            // over, and the original settings are restored in finally.
            ServiceManager.Settings = new ServerSettings { RoomCreationInterval = settings.RoomCreationInterval, DisconnectInterval = TimeSpan.FromMilliseconds(300) };
            try {
                alice.Connect("lobby");
                bob.Connect("lobby");
                timer.Interval = 50;
                Assert.Equal(200, bob.Status("disconnect", "lobby"));
                Assert.Equal(200, bob.Status("reconnect", "lobby"));
                Assert.Equal(200, alice.Status("disconnect", "lobby"));
                var aboutToLogOff = (System.Collections.IDictionary)module.GetType().GetField("aboutToLogOff", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
                // Waits at most 40 × 100 ms, four seconds, for alice to be logged off and dropped
                // from the module's waiting list.
                for (int i = 0; i < 40 && (alice.User.IsLoggedOn || aboutToLogOff.Contains(alice.User)); i++) {
                    Thread.Sleep(100);
                }

                Assert.False(alice.User.IsLoggedOn);
                // Once logged off, the user is no longer waited for.
                Assert.False(aboutToLogOff.Contains(alice.User));
                Assert.True(bob.User.IsLoggedOn);
            } finally {
                ServiceManager.Settings = settings;
                timer.Stop();
            }
        }
    }
}
