/*
 * Event data naming the user who joined or left a room.
 */
namespace CGWeb {
    using System;

    public class UserEventArgs : EventArgs {
        public UserEventArgs(User user) {
            this.User = user;
        }

        public User User {
            get;
            private set;
        }
    }
}
