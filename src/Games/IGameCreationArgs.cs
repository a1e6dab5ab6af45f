/*
 * Creation arguments for a game; ServiceManager casts them to each game's own argument type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CGWeb.Games
{
    public interface IGameCreationArgs
    {
        int RequiredPlayers { get; }
    }
}
