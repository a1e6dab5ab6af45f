/*
 * Drives one chatroom through the site's hubs with three clients: creating it, refusing a second
 * creation and a join of an unknown room, then inviting, joining, posting, whispering and leaving
 * until it closes. Each assertion reads the messages that a client's poll collected, so a missing
 * or extra delivery shows up as an empty or longer list.
 */
namespace CGWeb.Tests {
    using System;
    using System.Linq;
    using Xunit;

    public class ChatTests {
        [Fact]
        public void MembersChatWhisperAndLeaveAnEmptyRoomCloses() {
            var alice = new Client(timeZone: 2);
            var bob = new Client();
            var carol = new Client();
            alice.Connect("chat");
            bob.Connect("chat");
            carol.Connect("chat");

            var chatId = (string)alice.Invoke("chat", "TryCreateChatroom", "talk")["Data"]["Id"];
            // This is made right after the first room, so it falls inside the creation interval
            // and is refused.
            var tooSoon = alice.Invoke("chat", "TryCreateChatroom", "again");
            Assert.False((bool)tooSoon["HasSucceeded"]);
            Assert.Equal(ServerErrorMessages.AttemptToCreateRoomTooSoon, (string)tooSoon["Reason"]);
            Assert.Equal(ServerErrorMessages.RoomNotFound, (string)bob.Invoke("chat", "TryJoinChatroom", "nowhere")["Reason"]);

            alice.Invoke("chat", "InviteToChat", chatId, new[] { bob.Name, "nobody" });
            Assert.Equal(alice.Name, (string)bob.Received("invitedToChat").Single()[1]["Name"]);
            Assert.True((bool)bob.Invoke("chat", "TryJoinChatroom", chatId)["HasSucceeded"]);
            Assert.Equal(bob.Name, (string)alice.Received("userJoined").Single()[1]["Name"]);

            // Carol never joined, so her post reaches no one; the Single and Empty checks below
            // would fail if it did.
            carol.Invoke("chat", "SendMessage", chatId, "not a member");
            bob.Invoke("chat", "SendMessage", chatId, "hi");
            Assert.EndsWith("]: hi" + Environment.NewLine, (string)alice.Received("messageReceived").Single()[1]);
            Assert.Single(bob.Received("messageReceived"));
            Assert.Empty(carol.Received("messageReceived"));

            // Both the current hour and the hour five seconds later are allowed, in case the hour
            // turns during the call. At 23:59:58 UTC, with alice's offset of 2, the accepted
            // prefixes are alice's name followed by "[1:" or "[2:".
            var hours = new[] { DateTime.UtcNow.Hour, DateTime.UtcNow.AddSeconds(5).Hour }.Select(hour => alice.Name + "[" + (hour + 2) % 24 + ":");
            alice.Invoke("chat", "Whisper", bob.Name, "psst");
            var whisper = (string)bob.Received("whispered").Single()[0];
            Assert.Contains(hours, prefix => whisper.StartsWith(prefix, StringComparison.Ordinal));
            Assert.EndsWith(" whispers: psst" + Environment.NewLine, whisper);
            Assert.Empty(carol.Received("whispered"));

            bob.Invoke("chat", "LeaveChatroom", chatId);
            Assert.Equal("User request", (string)alice.Received("userLeft").Single()[2]);
            alice.Invoke("chat", "LeaveChatroom", chatId);
            Assert.Null(Lobby.Instance.FindChatroom(chatId));
        }
    }
}
