/*
 * Checks value helpers: ServerSettings defaults and equality, WebResource equality, the integer
 * interval and clamp extensions, and MultiKey equality and hashing, including null and
 * foreign-type arguments to Equals.
 */
namespace CGWeb.Tests {
    using System;
    using CGWeb.Games;
    using CGWeb.Math;
    using CGWeb.Utilities;
    using Xunit;

    public class HelperTests {
        [Fact]
        public void ServerSettingsDefaultAndEquality() {
            var settings = ServerSettings.Default;
            Assert.Equal(TimeSpan.FromSeconds(3), settings.RoomCreationInterval);
            Assert.Equal(TimeSpan.FromMinutes(5), settings.DisconnectInterval);
            Assert.True(settings == ServerSettings.Default);
            Assert.Equal(settings.GetHashCode(), ServerSettings.Default.GetHashCode());
            // Changing this value must leave ServerSettings.Default as it was, or the inequality
            // below would not hold.
            settings.DisconnectInterval = TimeSpan.Zero;
            Assert.True(settings != ServerSettings.Default);
            Assert.False(settings.Equals(null));
            Assert.False(settings.Equals("settings"));
        }

        [Fact]
        public void WebResourceEquality() {
            Assert.True(new WebResource("a.css") == new WebResource("a.css"));
            // Paths that differ only in case are unequal, so the comparison is case-sensitive.
            Assert.True(new WebResource("a.css") != new WebResource("A.css"));
            Assert.Equal(new WebResource("a.css").GetHashCode(), new WebResource("a.css").GetHashCode());
            Assert.False(new WebResource("a.css").Equals(null));
            Assert.False(new WebResource("a.css").Equals("a.css"));
            Assert.True(new WebResource("a.css").Equals((object)new WebResource("a.css")));
        }

        [Fact]
        public void MathHelperBounds() {
            // Both ends count: 3 lies in [1, 3], and 4 does not.
            Assert.True(3.IsInClosedInterval(1, 3));
            Assert.False(4.IsInClosedInterval(1, 3));
            // Values below the range give the lower bound, values above it give the upper bound,
            // and values inside it are returned unchanged.
            Assert.Equal(1, (-5).Clamp(1, 3));
            Assert.Equal(3, 9.Clamp(1, 3));
            Assert.Equal(2, 2.Clamp(1, 3));
        }

        [Fact]
        public void MultiKeyEquality() {
            var key = new MultiKey<int, string>(1, "a");
            Assert.True(key.Equals(new MultiKey<int, string>(1, "a")));
            Assert.False(key.Equals(new MultiKey<int, string>(1, "b")));
            Assert.False(key.Equals(new MultiKey<int, string>(2, "a")));
            Assert.Equal(key.GetHashCode(), new MultiKey<int, string>(1, "a").GetHashCode());
            // A null component still hashes without throwing and gives the same hash each time.
            Assert.Equal(new MultiKey<int, string>(1, null).GetHashCode(), new MultiKey<int, string>(1, null).GetHashCode());
        }
    }
}
