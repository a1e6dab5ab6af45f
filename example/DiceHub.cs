/*
 * SignalR hub named dice, for players of a dice gameroom. Ready sets the caller's flag in its
 * gameroom's ready states. Roll passes the caller to the room's DiceGame and, on a nonzero value,
 * calls rolled with the player's name and value on every client in the group named by the room's
 * id.
 */
namespace Example {
    using CGWeb;
    using CGWeb.Hubs;
    using Microsoft.AspNet.SignalR;
    using Microsoft.AspNet.SignalR.Hubs;

    [HubName("dice")]
    [AuthorizeGame(typeof(DiceGame))]
    public class DiceHub : Hub {
        public void Ready() {
            var user = Context.User as User;
            user.GetGameroom().PlayersReadyStates[user] = true;
        }

        public void Roll() {
            var user = Context.User as User;
            var gameroom = user.GetGameroom();
            int value = ((DiceGame)gameroom.Game).Roll(user);
            if (value > 0) {
                Clients.Group(gameroom.Id).rolled(user.Name, value);
            }
        }
    }
}
