using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal WCF (net.tcp) hacia el servicio T del servidor de aplicaciones Kactus
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }
        /// <summary>
        /// Crea el canal hacia net.tcp://IP:PUERTO/ nombre del contrato sin la I inicial
        /// </summary>
        /// <param name="pStIpDestino">IP DESTINO</param>
        /// <param name="pStPuerto">PUERTO</param>
        public ServiceWrapper(string pStIpDestino, string pStPuerto)
        {
            // No security, so the server must listen with an unsecured net.tcp binding too.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + pStIpDestino + ":" + pStPuerto + "/" + typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(binding, direccion).CreateChannel();
        }
    }
}
