using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF (net.tcp con sesion, cifrado con TLS) hacia el servidor de aplicaciones Kactus: valueA es el host,
    // valueB el puerto. El servidor se autentica con su certificado, que debe ser de confianza y llevar el nombre del host.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            ChannelFactory<T> fabrica = new ChannelFactory<T>(binding, direccion);
            Channel = fabrica.CreateChannel();
        }
    }
}
