using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel with a session to the service valueB on the server valueA (host:port).
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            // NetTcpBinding gives the transport session that SessionMode.Required needs.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
