namespace Example {
    using System;
    using System.Collections.Concurrent;
    using CGWeb;
    using CGWeb.Games;

    /// <summary>
    /// Each player rolls a die once; the game ends when every player has rolled.
    /// </summary>
    public class DiceGame : Game {
        private static readonly Random random = new Random();

        private readonly ConcurrentDictionary<User, int> rolls = new ConcurrentDictionary<User, int>();

        public DiceGame(DiceGameArgs args) : base(args) {
        }

        /// <summary>
        /// The value rolled, or 0 when the game is not running or the player has rolled already.
        /// </summary>
        public int Roll(User player) {
            int value;
            lock (random) {
                value = random.Next(1, 7);
            }

            if (this.State != GameState.Started || !this.rolls.TryAdd(player, value)) {
                return 0;
            }

            if (this.rolls.Count == this.RequiredPlayers) {
                this.End();
            }

            return value;
        }
    }
}
