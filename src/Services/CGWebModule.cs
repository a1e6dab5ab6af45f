/*
 * ASP.NET module that, on each request's authentication step, resolves the caller through the
 * registered authenticator and stores the result as the request's principal.
 */
using System;
using System.Web;

namespace CGWeb.Services
{
    public sealed class CGWebModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.AuthenticateRequest += OnAuthenticate;
        }
        public void Dispose()
        { }

        private void OnAuthenticate(object source, EventArgs e)
        {
            var app = source as HttpApplication;
            // ServiceManager.Init must have registered an authenticator before requests arrive.
            User user = ServiceManager.Authenticator.Authenticate(new CGWebRequest(app.Request));
            if (user != null)
            {
                // A resolved user counts as authenticated only while the lobby still holds a user
                // by that name; an unresolved request gets User.None rather than null.
                if (Lobby.Instance.FindUserByName(user.Name) != null)
                {
                    user.IsAuthenticated = true;
                }
                else
                {
                    user.IsAuthenticated = false;
                }
            }
            else
            {
                user = User.None;
            }
            app.Context.User = user;
        }
    }
}
