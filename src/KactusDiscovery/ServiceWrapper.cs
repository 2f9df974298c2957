/*
 * Opens an unsecured net.tcp WCF channel for contract T at host:port/ followed by the contract's
 * name without its first letter, e.g. IKBiIncinWCF at /KBiIncinWCF.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel;

        public ServiceWrapper(string servidor, string puerto)
        {
            string servicio = typeof(T).Name.Substring(1);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + servicio);
            this.Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }
    }
}
