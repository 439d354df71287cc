using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF (net.tcp con sesion, cifrado con TLS) hacia el servidor de aplicaciones Kactus en servidor:puerto.
    // El servidor se autentica con su certificado, que debe ser de confianza y llevar el nombre del servidor.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            ChannelFactory<T> fabrica = new ChannelFactory<T>(binding, direccion);
            // The channel is not opened yet; it opens on the first call.
            Channel = fabrica.CreateChannel();
        }
    }
}
