// Stand-in for SignalR's AuthorizeAttribute: an authenticated user, named in Users if any, in one
// of Roles if any.
using System;
using System.Linq;
using System.Security.Principal;

namespace Microsoft.AspNet.SignalR
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AuthorizeAttribute : Attribute
    {
        public string Roles { get; set; }

        public string Users { get; set; }

        public bool RequireOutgoing { get; set; }

        protected virtual bool UserAuthorized(IPrincipal user)
        {
            if (user == null || user.Identity == null || !user.Identity.IsAuthenticated)
            {
                return false;
            }

            var users = Split(Users);
            if (users.Length > 0 && !users.Contains(user.Identity.Name, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            var roles = Split(Roles);
            return roles.Length == 0 || roles.Any(user.IsInRole);
        }

        internal bool Authorize(IPrincipal user)
        {
            return UserAuthorized(user);
        }

        private static string[] Split(string names)
        {
            return (names ?? string.Empty).Split(',').Select(name => name.Trim()).Where(name => name.Length > 0).ToArray();
        }
    }
}
