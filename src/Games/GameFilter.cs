namespace CGWeb.Games {
    /// <summary>
    /// What a client looks for among custom gamerooms; a field at its default matches anything.
    /// </summary>
    public struct GameFilter {
        public string GameName {
            get;
            set;
        }

        public int RequiredPlayers {
            get;
            set;
        }

        public string OwnerName {
            get;
            set;
        }
    }
}
