// Stand-in for the Open.Nat port-mapping library, which no package registry here serves. It
// models a network with no UPnP or PMP router: discovery finds no device, as Open.Nat reports it.
namespace Open.Nat
{
    public enum Protocol
    {
        Tcp,
        Udp
    }

    public class Mapping
    {
        public Mapping(Protocol protocol, int privatePort, int publicPort)
        {
            Protocol = protocol;
            PrivatePort = privatePort;
            PublicPort = publicPort;
        }

        public Protocol Protocol { get; }

        public int PrivatePort { get; }

        public int PublicPort { get; }
    }

    public class NatDeviceNotFoundException : Exception
    {
        public NatDeviceNotFoundException() : base("No NAT device was found.")
        {
        }
    }

    public abstract class NatDevice
    {
        public abstract Task CreatePortMapAsync(Mapping mapping);

        public abstract Task DeletePortMapAsync(Mapping mapping);
    }

    public class NatDiscoverer
    {
        public Task<NatDevice> DiscoverDeviceAsync() => Task.FromException<NatDevice>(new NatDeviceNotFoundException());
    }
}
