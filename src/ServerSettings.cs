/*
 * Value type holding the room-creation and disconnect intervals. Default gives 3 seconds and 5
 * minutes, and equality compares both intervals.
 */
namespace CGWeb {
    using CGWeb.Utilities;
    using System;

    public struct ServerSettings {
        internal const string GameroomCreatedChatNameEnding = "'s Chatroom\u0003";

        public TimeSpan RoomCreationInterval {
            get;
            set;
        }

        /// <summary>
        /// CGWebHubPipelineModule logs off a user once a disconnect is at least this old.
        /// </summary>
        public TimeSpan DisconnectInterval {
            get;
            set;
        }

        public static ServerSettings Default {
            get {
                return new ServerSettings {
                    RoomCreationInterval = TimeSpan.FromSeconds(3),
                    DisconnectInterval = TimeSpan.FromMinutes(5)
                };
            }
        }

        public override bool Equals(object obj) {
            // The as-cast to a nullable yields null for null or for any object that is not a boxed
            // ServerSettings, so those compare unequal.
            var otherSettings = obj as ServerSettings?;
            if (otherSettings == null) {
                return false;
            }

            return (this.RoomCreationInterval == otherSettings.Value.RoomCreationInterval) &&
                (this.DisconnectInterval == otherSettings.Value.DisconnectInterval);
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal settings hash alike.
        /// </summary>
        public override int GetHashCode() {
            return Hasher.Hash(this.RoomCreationInterval, this.DisconnectInterval);
        }

        public static bool operator ==(ServerSettings value1, ServerSettings value2) {
            return value1.Equals(value2);
        }

        public static bool operator !=(ServerSettings value1, ServerSettings value2) {
            return !value1.Equals(value2);
        }
    }
}
