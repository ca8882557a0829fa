/*
 * Lists the broker connection states, numbered 0 to 4. The default value is Disconnected.
 */
namespace TALRIVO.Domain;

public enum BrokerConnectionState
{
    Disconnected = 0,
    Connecting = 1,
    Reconnecting = 2,
    Connected = 3,
    Faulted = 4
}
