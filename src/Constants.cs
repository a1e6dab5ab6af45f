/*
 * Shared enums and small interfaces for connection, game, player and room states, for action
 * results carrying an optional payload, and for entities that have an id and a name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CGWeb
{
    public enum ConnectionState
    {
        Offline,
        Online,
        LoggingOff
    }
    /// <summary>
    /// Json.NET writes this enum as member names such as "Started"; ConnectionState and
    /// UserRoomState have no such converter, so Json.NET writes them as integers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GameState
    {
        NotStarted,
        Started,
        Ended
    }
    public interface IActionResult
    {
        bool HasSucceeded { get; }
        string Reason { get; }
    }
    public interface IActionResult<T> : IActionResult
    {
        T Data { get; }
    }
    public interface IIdentifiable
    {
        string Id { get; }
        string Name { get; }
    }
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PlayerState
    {
        Available,
        Playing,
        Queued,
        Busy,
        InGameroom
    }
    public enum UserRoomState
    {
        Open,
        Closing,
        Closed
    }
}
