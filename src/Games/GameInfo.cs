/*
 * Describes one game for the server: its game type, creation-arguments type and hub type, plus a
 * delegate that builds a Game from creation arguments; all four are set only by the constructor.
 */
namespace CGWeb.Games {
    using System;

    public class GameInfo {
        public Type GameType {
            get;
            private set;
        }

        public Type GameCreationArgsType {
            get;
            private set;
        }

        public Type GameHubType {
            get;
            private set;
        }

        public Func<IGameCreationArgs, Game> Activator {
            get;
            private set;
        }

        public GameInfo(Type game, Type gameArgs, Type gameHub, Func<IGameCreationArgs, Game> activator) {
            this.GameType = game;
            this.GameCreationArgsType = gameArgs;
            this.GameHubType = gameHub;
            this.Activator = activator;
        }
    }
}
