/*
 * Service contracts set through ServiceManager.RegisterService: one resolves a request to a User,
 * the other formats chat, whisper and system lines for a time zone.
 */
using System;

namespace CGWeb.Services
{
    public interface IAuthenticator
    {
        User Authenticate(IRequest request);
    }

    public interface IMessageCenter
    {
        string FormatCommon(User author, DateTime timestamp, int timeZone, string text);
        string FormatWhisper(User author, DateTime timestamp, int timeZone, string text);
        string FormatSystem(DateTime timestamp, int timeZone, string text);
    }
}
