/*
 * Outcome of a user action: a success flag and a reason. The shared Success and Failure instances
 * leave the reason empty, and private setters keep any result unchanged after construction.
 */
namespace CGWeb {
    public class DefaultActionResult : IActionResult {
        private static readonly DefaultActionResult success = new DefaultActionResult(true, string.Empty);

        private static readonly DefaultActionResult failure = new DefaultActionResult(false, string.Empty);

        public DefaultActionResult(bool hasSucceeded, string reason) {
            this.HasSucceeded = hasSucceeded;
            this.Reason = reason;
        }

        public static DefaultActionResult Success {
            get { return success; }
        }

        public static DefaultActionResult Failure {
            get { return failure; }
        }

        public bool HasSucceeded {
            get;
            private set;
        }

        public string Reason {
            get;
            private set;
        }
    }
}
