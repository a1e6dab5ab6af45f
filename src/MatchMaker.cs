namespace CGWeb {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using CGWeb.Games;

    internal static class MatchMaker {
        private static long gameroomIndexer;

        // Warning: When this method is invoked concurrently, there
        //          is no guarantee that none of them will find the
        //          gameroom that also others has found and the game
        //          will start for one user only
        public static Gameroom FindAppropriateRoom(Game game, ICollection<Gameroom> rooms) {
            var room = rooms.FirstOrDefault(
                x =>
                !x.HasStarted &&
                x.Count < x.Game.RequiredPlayers &&
                x.Game.IsSameModeAs(game));

            if (room == null) {
                // The counter is incremented atomically, so concurrent callers get distinct names.
                // For example, game "X" produces "X1", then "X2".
                string name = game.Name + Interlocked.Increment(ref gameroomIndexer).ToString(CultureInfo.InvariantCulture);
                room = new Gameroom(name, game);
            }

            return room;
        }
    }
}
