/*
 * Restricts a SignalR hub or hub method to callers whose gameroom is running one particular game
 * type, on top of the base authorization check.
 */
using System;
using System.Security.Principal;
using CGWeb.Games;
using Microsoft.AspNet.SignalR;

namespace CGWeb.Hubs
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class AuthorizeGameAttribute : AuthorizeAttribute
    {
        public Type GameType { get; private set; }

        public AuthorizeGameAttribute(Type gameType)
        {
            // IsSubclassOf is false for Game itself, so only derived game types are accepted and a
            // wrong mapping fails when the attribute is built.
            if (!gameType.IsSubclassOf(typeof(Game)))
            {
                throw new ArgumentException("Your hub must map to a CGWeb.Games.Game", "gameType");
            }
            GameType = gameType;
        }

        protected override bool UserAuthorized(IPrincipal user)
        {
            // The gameroom check runs only if base authorization passed; a caller with no
            // gameroom, or whose game's exact type differs from GameType, is refused, so a game
            // derived from GameType doesn't match either.
            var ret = base.UserAuthorized(user);
            if (ret)
            {
                var gameroom = (user as User).GetGameroom();
                if (gameroom == null || gameroom.Game.GetType() != GameType)
                {
                    ret = false;
                }
            }
            return ret;
        }
    }
}
