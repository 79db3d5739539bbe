namespace KactusDiscovery
{
    using System.ServiceModel;

    // Abre el canal WCF (sesion net.tcp) con el servidor de aplicaciones Kactus
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmAsnivWCF");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
