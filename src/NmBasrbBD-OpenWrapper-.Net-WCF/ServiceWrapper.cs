/*
 * Opens a WCF client channel for contract T over net.tcp without security; the path drops the type
 * name's first letter, so IKNmBasrbWCF is reached at /KNmBasrbWCF.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            // net.tcp://{servidor}:{puerto}/{nombre del contrato sin la I inicial}
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }
    }
}
