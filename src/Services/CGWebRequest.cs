/*
 * Adapts System.Web's HttpRequest to IRequest, so authenticators read cookies, form, headers,
 * query string, server variables, URL and principal through an interface. Each property reads the
 * wrapped request at the moment it is accessed.
 */
using System;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Web;

namespace CGWeb.Services
{
    public class CGWebRequest : IRequest
    {
        private HttpRequest request;
        public CGWebRequest(HttpRequest request)
        {
            this.request = request;
        }

        public HttpCookieCollection Cookies { get { return request.Cookies; } }
        public NameValueCollection Form { get { return request.Form; } }
        public NameValueCollection Headers { get { return request.Headers; } }
        public NameValueCollection QueryString { get { return request.QueryString; } }
        public NameValueCollection ServerVariables { get { return request.ServerVariables; } }
        public Uri Url { get { return request.Url; } }
        /// <summary>
        /// Comes from the request's HTTP context, where CGWebModule stores the resolved user.
        /// </summary>
        public IPrincipal User { get { return request.RequestContext.HttpContext.User; } }
    }
}
