using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel for contract T: net.tcp without security, at
    /// net.tcp://{host}:{port}/AppServer.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/AppServer");
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
