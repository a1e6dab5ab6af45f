/*
 * At start, this initializes ServiceManager and then registers DiceGame with its arguments type,
 * hub and factory.
 */
namespace Example {
    using System.Web;
    using CGWeb.Services;

    public class Global : HttpApplication {
        public void Application_Start() {
            ServiceManager.Init();
            ServiceManager.RegisterGame<DiceGame, DiceGameArgs, DiceHub>(args => new DiceGame(args));
        }
    }
}
