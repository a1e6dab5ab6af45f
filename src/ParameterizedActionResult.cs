/*
 * Action result that also carries data of type T. The second constructor copies another result's
 * outcome and reason, so passing null for that result throws.
 */
namespace CGWeb {
    public class ParameterizedActionResult<T> : DefaultActionResult, IActionResult<T> {
        public ParameterizedActionResult(bool hasSucceeded, string reason, T data) : base(hasSucceeded, reason) {
            this.Data = data;
        }

        /// <summary>
        /// Keeps the outcome and reason of another result.
        /// </summary>
        public ParameterizedActionResult(IActionResult result, T data) : this(result.HasSucceeded, result.Reason, data) {
        }

        public T Data {
            get;
            private set;
        }
    }
}
