namespace KactusDiscovery
{
    using System.ServiceModel;

    // Abre el canal WCF (sesion net.tcp) con el servidor de aplicaciones Kactus
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            // No transport security; the server binding must use the same mode.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmAsnivWCF");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
