// Stand-in for SignalR's transport: one HTTP handler for connect, reconnect, disconnect, invoke and
// poll. It answers {"Result": ..., "Messages": [...]} with what was queued for the connection.
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// Unlike SignalR's transports, which report a failed or unknown hub method and bad arguments
    /// to the client inside a JSON result, this handler answers such failures with a plain-text
    /// HTTP status of 400 or 500.
    /// </summary>
    public class HubTransportHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var manager = GlobalHost.ConnectionManager;
            string action = Field(context, "action");
            string connectionId = Field(context, "connectionId");
            object result = null;
            try
            {
                if (action == "connect" || action == "reconnect" || action == "disconnect")
                {
                    if (action != "connect" && connectionId == null)
                    {
                        throw new HttpException(400, "connectionId is required");
                    }

                    var type = FindHub(context);
                    if (action != "disconnect")
                    {
                        Authorize(context.User, type);
                    }

                    connectionId = manager.Connect(connectionId);
                    var hub = manager.CreateHub(type, context.User, connectionId);
                    // A false from any module ends this request with 403 below. In SignalR, a
                    // false from these hooks only skips the hub's own connect, reconnect or
                    // disconnect handler, and the connection is not refused.
                    bool accepted = GlobalHost.HubPipeline.Run(module =>
                        action == "connect" ? module.BeforeConnect(hub) :
                        action == "reconnect" ? module.BeforeReconnect(hub) : module.BeforeDisconnect(hub));
                    if (action == "disconnect")
                    {
                        manager.Disconnect(connectionId);
                    }

                    if (!accepted)
                    {
                        throw new HttpException(403, "The hub pipeline refused to " + action);
                    }

                    result = connectionId;
                }
                else if (action == "invoke")
                {
                    result = Invoke(context, connectionId);
                }
                else if (action != "poll")
                {
                    throw new HttpException(400, "Unknown action: " + action);
                }
            }
            catch (HttpException e)
            {
                Answer(context, e.GetHttpCode(), e.Message);
                return;
            }
            catch (JsonException e)
            {
                Answer(context, 400, e.Message);
                return;
            }
            catch (TargetInvocationException e)
            {
                Answer(context, 500, e.InnerException.Message);
                return;
            }

            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(new { Result = result, Messages = manager.Drain(connectionId) }));
        }

        private static object Invoke(HttpContext context, string connectionId)
        {
            var type = FindHub(context);
            Authorize(context.User, type);
            var name = Field(context, "method");
            var args = JArray.Parse(Field(context, "args") ?? "[]");
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => !m.IsSpecialName && string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
            if (method == null)
            {
                throw new HttpException(400, "Unknown method: " + name + " with " + args.Count + " arguments");
            }

            Authorize(context.User, method);
            var values = method.GetParameters().Select((parameter, i) => args[i].ToObject(parameter.ParameterType)).ToArray();
            return method.Invoke(GlobalHost.ConnectionManager.CreateHub(type, context.User, connectionId), values);
        }

        private static Type FindHub(HttpContext context)
        {
            var name = Field(context, "hub");
            var type = name == null ? null : GlobalHost.ConnectionManager.FindHubType(name);
            if (type == null)
            {
                throw new HttpException(400, "Unknown hub: " + name);
            }

            return type;
        }

        private static void Authorize(System.Security.Principal.IPrincipal user, MemberInfo member)
        {
            foreach (AuthorizeAttribute attribute in member.GetCustomAttributes(typeof(AuthorizeAttribute), true))
            {
                if (!attribute.Authorize(user))
                {
                    throw new HttpException(403, "Not authorized for " + member.Name);
                }
            }
        }

        private static string Field(HttpContext context, string name)
        {
            var value = context.Request.Form[name] ?? context.Request.QueryString[name];
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static void Answer(HttpContext context, int statusCode, string reason)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "text/plain";
            context.Response.Write(reason);
        }
    }
}
