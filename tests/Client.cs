/*
 * Gives the tests a logged-on user who reaches the hubs by building an HttpContext and running
 * HubTransportHandler on it. Connect stores the id that the handler returns, and every later
 * request carries it. Each answer's queued messages are appended to Messages, which Received
 * filters by method name after a poll.
 */
namespace CGWeb.Tests {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Security.Principal;
    using System.Web;
    using CGWeb.Services;
    using Example;
    using Microsoft.AspNet.SignalR;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Xunit;

    /// <summary>
    /// A logged-on user who calls the hubs through the site's transport handler, as a browser does.
    /// The site is started once, by its own Global.
    /// </summary>
    internal class Client {
        /// <summary>
        /// This counter is shared across all instances and bumped atomically, so each client gets a
        /// distinct name such as user1 or user2; the lobby refuses duplicate names.
        /// </summary>
        private static int count;

        static Client() {
            new Global().Application_Start();
        }

        public Client(string role = RoleManager.Player, int timeZone = 0) {
            this.User = new User(new Player("user" + Interlocked.Increment(ref count)), role);
            this.User.TimeZone = timeZone;
            Assert.True(this.User.LogOn().HasSucceeded);
            this.User.IsAuthenticated = true;
            this.Messages = new List<JObject>();
        }

        public User User { get; private set; }

        public string ConnectionId { get; set; }

        public List<JObject> Messages { get; private set; }

        public string Name {
            get { return this.User.Name; }
        }

        /// <summary>
        /// Returns the status code. The body is parsed as JSON only on 200, because error answers
        /// are plain text, so result stays null on any other code.
        /// </summary>
        public static int Request(IPrincipal user, string query, out JToken result, List<JObject> messages = null) {
            var writer = new StringWriter();
            var context = new HttpContext(new HttpRequest(string.Empty, "http://localhost/signalr", query), new HttpResponse(writer));
            context.User = user;
            new HubTransportHandler().ProcessRequest(context);
            result = null;
            if (context.Response.StatusCode == 200) {
                var answer = JObject.Parse(writer.ToString());
                result = answer["Result"];
                if (messages != null) {
                    messages.AddRange(answer["Messages"].Cast<JObject>());
                }
            }

            return context.Response.StatusCode;
        }

        /// <summary>
        /// For calls that a test expects to fail: unlike Invoke and Connect, it does not assert
        /// 200.
        /// </summary>
        public int Status(string action, string hub, string method = null, params object[] args) {
            JToken result;
            return this.Send(action, hub, method, args, out result);
        }

        public string Connect(string hub) {
            this.ConnectionId = (string)this.Call("connect", hub, null, null);
            return this.ConnectionId;
        }

        public JToken Invoke(string hub, string method, params object[] args) {
            return this.Call("invoke", hub, method, args);
        }

        /// <summary>
        /// The arguments of each message of that name received so far.
        /// </summary>
        public JArray[] Received(string method) {
            // The poll drains whatever is queued for this connection into Messages. Since Messages
            // keeps everything received so far, earlier messages of the same name are returned
            // again.
            this.Status("poll", null);
            return this.Messages.Where(message => (string)message["Method"] == method).Select(message => (JArray)message["Args"]).ToArray();
        }

        private JToken Call(string action, string hub, string method, object[] args) {
            JToken result;
            Assert.Equal(200, this.Send(action, hub, method, args, out result));
            return result;
        }

        private int Send(string action, string hub, string method, object[] args, out JToken result) {
            // A null hub or method becomes an empty value, which the handler reads as absent. Args
            // go as an escaped JSON array, so Invoke("chat", "SendMessage", id, "hi") sends the
            // escaped form of [id,"hi"], and null args send [].
            string query = "action=" + action + "&hub=" + hub + "&method=" + method + "&connectionId=" + this.ConnectionId +
                "&args=" + Uri.EscapeDataString(JsonConvert.SerializeObject(args ?? new object[0]));
            return Request(this.User, query, out result, this.Messages);
        }
    }
}
