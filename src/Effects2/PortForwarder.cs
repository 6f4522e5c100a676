/*
 * Opens and closes a UDP port mapping on a NAT router found through Open.Nat, using the same port
 * number outside and inside. Creation writes its outcome to the network's log lines and returns
 * whether it worked, while deletion ignores every error. Each call runs its own device discovery,
 * so the two share no state.
 */
using System.Threading.Tasks;
using Open.Nat;
using App.Strings;
using Core;
using Menus;
namespace Effects2;
internal class PortForwarder
{
    public static async Task<bool> CreateMappingAsync(int port, GameNetwork network)
    {
        try
        {
            var discoverer = new NatDiscoverer();
            var device = await discoverer.DiscoverDeviceAsync();
            await device.CreatePortMapAsync(new Mapping(Protocol.Udp, port, port));
            network.GetLogLines().Add(
                StringTable.GetString6716() +
                port +
                StringTable.GetString6717());
            // Each log line written here is paired with a 0 entry added to the session's
            // MessageTimes.
            GameSession.GetInstance().MessageTimes.Add(0f);
            return true;
        }
        catch (Exception ex)
        {
            // Any failure lands here, including discovery finding no device, and the method
            // returns false instead of rethrowing.
            network.GetLogLines().Add(StringTable.GetString6718() + ex.Message + StringTable.GetPortMapFailedSuffix());
            GameSession.GetInstance().MessageTimes.Add(0f);
            return false;
        }
    }
    public static async Task DeleteMappingAsync(int port)
    {
        try
        {
            var discoverer = new NatDiscoverer();
            var device = await discoverer.DiscoverDeviceAsync();
            // Errors are swallowed, so deleting a port that was never mapped still returns
            // normally.
            await device.DeletePortMapAsync(new Mapping(Protocol.Udp, port, port));
        }
        catch (Exception)
        {
        }
    }
}
