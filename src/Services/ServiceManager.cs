/*
 * Static registry for the server's pluggable services, game types and settings, set up by Init.
 * Init adds the hub pipeline module, registers the default message center and authenticator,
 * creates the game table, runs Lobby.Init before the hub Init methods that subscribe to
 * Lobby.Instance, then loads default settings. RegisterGame and ResolveGame need Init to have run,
 * since the table is created there, and services registered before Init are replaced by the
 * defaults.
 */
using System;
using System.Collections.Concurrent;
using CGWeb.Games;
using CGWeb.Hubs;
using Microsoft.AspNet.SignalR;

namespace CGWeb.Services
{
    public static class ServiceManager
    {
        private static ConcurrentDictionary<string, GameInfo> gameActivators;

        public static IMessageCenter MessageCenter { get; private set; }
        public static IAuthenticator Authenticator { get; private set; }

        public static ServerSettings Settings { get; set; }

        public static void RegisterService<T>(Func<T> activator)
        {
            if (activator == null)
            {
                throw new ArgumentNullException("activator");
            }

            var type = typeof(T);
            // Only the two known service interfaces are recognized; any other T is ignored, and
            // the activator runs at once.
            if (type == typeof(IMessageCenter))
            {
                MessageCenter = activator() as IMessageCenter;
            }
            else if (type == typeof(IAuthenticator))
            {
                Authenticator = activator() as IAuthenticator;
            }
        }

        public static void RegisterGame<TGame, TGameArgs, TGameHub>(Func<TGameArgs, TGame> activator)
            where TGame : Game
            where TGameArgs : IGameCreationArgs
            where TGameHub : Hub
        {
            if (activator == null)
            {
                throw new ArgumentNullException("activator");
            }

            // Note: Lambda to convert Func<TGameArgs, Game> to Func<IGameCreationArgs, Game>.
            var game = new GameInfo(typeof(TGame), typeof(TGameArgs), typeof(TGameHub), args => activator((TGameArgs)args));
            // Keyed by the game type's simple name, e.g. "HangmanGame"; registering that name
            // again replaces the entry, and the stored activator casts its argument to TGameArgs,
            // so other creation args throw InvalidCastException.
            gameActivators.AddOrUpdate(game.GameType.Name, game, (key, value) => game);
        }

        public static GameInfo ResolveGame(string gameName)
        {
            GameInfo game;
            // The exact name is tried first, then the name with "Game" appended; if neither is
            // found, game keeps the default value TryGetValue leaves.
            if (gameActivators.TryGetValue(gameName, out game))
            {
                return game;
            }
            // example: {args.Game} is given "Hangman" by client, but INSIDE the client is "HangmanGame"
            gameActivators.TryGetValue(gameName + "Game", out game);
            return game;
        }

        public static void Init()
        {
            GlobalHost.HubPipeline.AddModule(new CGWebHubPipelineModule());

            RegisterService<IMessageCenter>(() => new DefaultMessageCenter());
            RegisterService<IAuthenticator>(() => new DefaultAuthenticator());

            gameActivators = new ConcurrentDictionary<string, GameInfo>();

            Lobby.Init();
            HubHelper.Init();
            GameroomHub.Init();
            LobbyHub.Init();

            Settings = ServerSettings.Default;
        }
    }
}
