/*
 * Creation arguments for the dice game, holding only how many players it needs.
 */
namespace Example {
    using CGWeb.Games;

    public class DiceGameArgs : IGameCreationArgs {
        public int RequiredPlayers {
            get;
            set;
        }
    }
}
