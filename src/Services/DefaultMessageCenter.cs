/*
 * Formats chat lines as name, bracketed time, then text, with " whispers:" for whispers; every
 * line ends in a newline, and system messages are the text plus a newline.
 */
using System;
using System.Globalization;

namespace CGWeb.Services
{
    public class DefaultMessageCenter : IMessageCenter
    {
        public string FormatCommon(User author, DateTime timestamp, int timeZone, string text)
        {
                // Only the hour is shifted by timeZone and wrapped into 0–23, unpadded: hour 2
                // with timeZone -5 gives ((-3 % 24) + 24) % 24 = 21; minutes, seconds and date are
                // left as they are.
                return string.Format(CultureInfo.InvariantCulture, "{0}[{1}:{2:D2}:{3:D2}]: {4}{5}", author.Entity.Name, ((timestamp.Hour + timeZone) % 24 + 24) % 24, timestamp.Minute, timestamp.Second, text, Environment.NewLine);
        }
        public string FormatWhisper(User author, DateTime timestamp, int timeZone, string text)
        {
                return string.Format(CultureInfo.InvariantCulture, "{0}[{1}:{2:D2}:{3:D2}] whispers: {4}{5}", author.Entity.Name, ((timestamp.Hour + timeZone) % 24 + 24) % 24, timestamp.Minute, timestamp.Second, text, Environment.NewLine);
        }
        public string FormatSystem(DateTime timestamp, int timeZone, string text)
        {
                return text + Environment.NewLine;
        }
    }
}
