namespace Example {
    using System;
    using CGWeb;

    /// <summary>
    /// The site's own record of a user: a new id for each log-on.
    /// </summary>
    public class Player : IIdentifiable {
        public Player(string name) {
            this.Id = Guid.NewGuid().ToString("N");
            this.Name = name;
        }

        public string Id {
            get;
            private set;
        }

        public string Name {
            get;
            private set;
        }
    }
}
