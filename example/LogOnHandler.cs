/*
 * HTTP handler that logs users on or off and writes the action result as JSON. Log-off goes
 * through the request's principal, cast to User, and clears the forms cookie. Log-on builds a User
 * around a new Player and sets a non-persistent forms cookie under the given name only when the
 * lobby accepts it.
 */
namespace Example {
    using System.Globalization;
    using System.Web;
    using System.Web.Security;
    using CGWeb;
    using CGWeb.Services;
    using Newtonsoft.Json;

    /// <summary>
    /// action=logon with name, role (Player when none is given) and timezone (hours); action=logoff
    /// for the request's user. Answers the action result as JSON.
    /// </summary>
    public class LogOnHandler : IHttpHandler {
        public bool IsReusable {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context) {
            IActionResult result;
            // Any other action value, or none at all, is handled as a log-on.
            if (context.Request["action"] == "logoff") {
                ((User)context.User).LogOff();
                FormsAuthentication.SignOut();
                result = DefaultActionResult.Success;
            } else {
                string name = context.Request["name"];
                var user = new User(new Player(name), context.Request["role"] ?? RoleManager.Player);
                // A missing timezone counts as 0. A non-numeric one makes int.Parse throw before
                // any result is written.
                user.TimeZone = int.Parse(context.Request["timezone"] ?? "0", CultureInfo.InvariantCulture);
                result = user.LogOn();
                if (result.HasSucceeded) {
                    FormsAuthentication.SetAuthCookie(name, false);
                }
            }

            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(result));
        }
    }
}
