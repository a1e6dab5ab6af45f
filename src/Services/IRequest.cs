/*
 * Request abstraction that IAuthenticator implementations read from: cookies, form and query
 * values, headers, server variables, URL and principal, without holding the HttpRequest itself.
 */
using System;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Web;

namespace CGWeb.Services
{
    public interface IRequest
    {
        HttpCookieCollection Cookies { get; }
        NameValueCollection Form { get; }
        NameValueCollection Headers { get; }
        NameValueCollection QueryString { get; }
        NameValueCollection ServerVariables { get; }
        Uri Url { get; }
        IPrincipal User { get; }
    }
}
