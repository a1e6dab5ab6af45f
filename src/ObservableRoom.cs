/*
 * Base for rooms that raise UserJoined and UserLeft. Subclasses call the protected raisers, which
 * copy the delegate first so that an unsubscribe between check and call can't turn it null.
 */
namespace CGWeb {
    using System;

    /// <summary>
    /// A place that users join and leave, with events that tell of both.
    /// </summary>
    public abstract class ObservableRoom {
        public event EventHandler<UserEventArgs> UserJoined;

        public event EventHandler<UserLeftEventArgs> UserLeft;

        protected void OnUserJoined(UserEventArgs args) {
            var handler = this.UserJoined;
            if (handler != null) {
                handler(this, args);
            }
        }

        protected void OnUserLeft(UserLeftEventArgs args) {
            var handler = this.UserLeft;
            if (handler != null) {
                handler(this, args);
            }
        }

        /// <summary>
        /// This drops every subscriber at once, so later joins and leaves reach no handler.
        /// </summary>
        internal void UnsubscribeEventHandlers() {
            this.UserJoined = null;
            this.UserLeft = null;
        }
    }
}
