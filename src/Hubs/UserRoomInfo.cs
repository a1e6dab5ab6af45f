/*
 * Wraps a UserRoom for clients, exposing the room and a fresh array of its users on each read.
 */
using System.Collections.Generic;
using System.Linq;

namespace CGWeb.Hubs
{
    public class UserRoomInfo
    {
        public UserRoom Room { get; private set; }

        public IEnumerable<User> Users { get { return Room.ToArray(); } }

        public UserRoomInfo(UserRoom room)
        {
            Room = room;
        }
    }
}
