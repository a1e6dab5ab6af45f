/*
 * Leave event data adding a reason, which is empty when the one-argument DisconnectUser is used.
 */
namespace CGWeb {
    public class UserLeftEventArgs : UserEventArgs {
        public UserLeftEventArgs(User user, string reason) : base(user) {
            this.Reason = reason;
        }

        public string Reason {
            get;
            private set;
        }
    }
}
