using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal net.tcp hacia el servidor de aplicaciones para el contrato T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal creado hacia net.tcp://servidor:puerto/{nombre del contrato sin la I inicial}.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            string address = "net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name.Substring(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            KnownTypesBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }
}
