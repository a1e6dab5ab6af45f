/*
 * Role name constants for authorization attributes.
 */
using System.Web;
using System.Web.Security;

namespace CGWeb.Services
{
    public static class RoleManager 
    {
        public const string Guest = "Guest";
        public const string Chatter = "Chatter";
        public const string Player = "Player";
        public const string Admin = "Admin";
        public const string Empty = "";
        /// <summary>
        /// Comma-separated lists for attribute Roles; GameroomHubRoles leaves out Chatter, and
        /// Empty sets no role restriction where LobbyHub uses it.
        /// </summary>
        public const string ChatHubRoles = Admin + ", " + Player + ", " + Chatter + ", " + Guest;
        public const string GameroomHubRoles = Admin + ", " + Player + ", "  + Guest;
    }
}
