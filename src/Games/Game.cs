namespace CGWeb.Games {
    using System;

    /// <summary>
    /// The base of every registered game. Its gameroom starts it; its own code ends it.
    /// </summary>
    public abstract class Game {
        private readonly IGameCreationArgs args;

        protected Game(IGameCreationArgs args) {
            this.args = args;
            this.State = GameState.NotStarted;
        }

        internal event EventHandler Ended;

        /// <summary>
        /// The type's name, which ServiceManager registers the game under.
        /// </summary>
        public string Name {
            get { return this.GetType().Name; }
        }

        public int RequiredPlayers {
            get { return this.args.RequiredPlayers; }
        }

        public GameState State {
            get;
            private set;
        }

        /// <summary>
        /// Match making puts players of games of the same mode together: by default the same game
        /// for the same number of players.
        /// </summary>
        public virtual bool IsSameModeAs(Game game) {
            return game != null && game.GetType() == this.GetType() && game.RequiredPlayers == this.RequiredPlayers;
        }

        internal void Start() {
            this.State = GameState.Started;
        }

        protected void End() {
            this.State = GameState.Ended;
            var handler = this.Ended;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
