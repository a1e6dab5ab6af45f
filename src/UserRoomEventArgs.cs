/*
 * Event data that carries one user room.
 */
namespace CGWeb {
    using System;

    public class UserRoomEventArgs : EventArgs {
        public UserRoomEventArgs(UserRoom userRoom) {
            this.UserRoom = userRoom;
        }

        public UserRoom UserRoom {
            get;
            private set;
        }
    }
}
