/*
 * Watches SignalR connection events to log off users who stay disconnected. A disconnect records
 * the user with the current UTC time. A new connection id or a reconnect drops that record. A
 * timer firing every five minutes logs off and removes each user whose record is at least
 * ServerSettings.DisconnectInterval old.
 */
namespace CGWeb.Hubs {
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Timers;
    using CGWeb.Services;
    using Microsoft.AspNet.SignalR.Hubs;

    internal class CGWebHubPipelineModule : HubPipelineModule {
        /// <summary>
        /// 5 × 60 × 1000 = 300000 milliseconds, the unit System.Timers.Timer takes.
        /// </summary>
        private const double TimerInterval = 5.0 * 60 * 1000; // 5 minutes

        private ConcurrentDictionary<User, DateTime> aboutToLogOff;

        private Timer timer;

        public CGWebHubPipelineModule() {
            this.timer = new Timer(TimerInterval);
            this.timer.AutoReset = true;
            this.timer.Enabled = true;
            // The age is checked only on each tick. With the default five-minute
            // DisconnectInterval, a user who disconnects just before a tick is logged off about
            // five minutes later. One who disconnects just after a tick is logged off about ten
            // minutes later.
            this.timer.Elapsed +=
                delegate(object source, ElapsedEventArgs args) {
                var offlineUsers = from pair in this.aboutToLogOff
                                   where DateTime.UtcNow - pair.Value >= ServiceManager.Settings.DisconnectInterval
                                   select pair.Key;
                foreach (var user in offlineUsers) {
                    user.LogOff();
                    DateTime outDateTime;
                    this.aboutToLogOff.TryRemove(user, out outDateTime);
                }
                };
            this.timer.Start();
            this.aboutToLogOff = new ConcurrentDictionary<User, DateTime>();
        }

        protected override bool OnBeforeConnect(IHub hub) {
            var user = hub.Context.User as User;
            if (user.ConnectionId != hub.Context.ConnectionId) {
                user.SetUserConnectionId(hub.Context.ConnectionId);
                DateTime outDateTime;
                this.aboutToLogOff.TryRemove(user, out outDateTime);
            }

            return true;
        }

        protected override bool OnBeforeDisconnect(IHub hub) {
            var user = hub.Context.User as User;
            // A repeated disconnect overwrites the stored time, restarting the wait.
            this.aboutToLogOff.AddOrUpdate(user, DateTime.UtcNow, (User oldUser, DateTime oldDateTime) => DateTime.UtcNow);
            return true;
        }

        protected override bool OnBeforeReconnect(IHub hub) {
            var user = hub.Context.User as User;
            DateTime outDateTime;
            this.aboutToLogOff.TryRemove(user, out outDateTime);
            return true;
        }
    }
}
