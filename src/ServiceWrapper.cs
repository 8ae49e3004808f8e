using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel for contract T: net.tcp without security, at
    /// net.tcp://{valueA}:{valueB}/AppServer, where valueA is the host and valueB the TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/AppServer");
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
