/*
 * Identifies a request's user by looking names up in the lobby, first from a forms authentication
 * cookie, then from a name sent in the form or query string. It never creates users; an unknown
 * name yields null, which CGWebModule turns into User.None.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;

namespace CGWeb.Services
{
    public class DefaultAuthenticator : IAuthenticator
    {
        public User Authenticate(IRequest request)
        {
            //cookies
            if (request.Cookies.AllKeys.Contains(FormsAuthentication.FormsCookieName))
            {
                var cookie = request.Cookies[FormsAuthentication.FormsCookieName];
                FormsAuthenticationTicket ticket = null;
                try
                {
                    // Decrypt throws on empty or undecryptable values; the catch leaves ticket
                    // null, so lookup falls through to the form fields.
                    ticket = FormsAuthentication.Decrypt(cookie.Value);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is HttpException)
                {
                    //an empty or malformed cookie names nobody
                }
                if (ticket != null && !ticket.Expired && !string.IsNullOrEmpty(ticket.Name))
                {
                    // The ticket name is tried as a user name, then as an id; a valid cookie
                    // naming nobody returns null without checking the form.
                    return Lobby.Instance.FindUserByName(ticket.Name) ?? Lobby.Instance.FindUserById(ticket.Name);
                }
            }

            //form
            const string username = "username";
            const string user = "user";
            string name = null;
            // Fixed priority: form "username", form "user", query "username", query "user"; the
            // first key present wins, whatever its value.
            if (request.Form.AllKeys.Contains(username))
            {
                name = request.Form[username];
            }
            else if (request.Form.AllKeys.Contains(user))
            {
                name = request.Form[user];
            }
            else if (request.QueryString.AllKeys.Contains(username))
            {
                name = request.QueryString[username];
            }
            else if (request.QueryString.AllKeys.Contains(user))
            {
                name = request.QueryString[user];
            }
            // Null only when none of the four keys is present.
            if (name == null)
            {
                return null;
            }
            return Lobby.Instance.FindUserByName(name);
        }
    }
}
