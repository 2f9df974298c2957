using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            string servicio = typeof(T).Name.Substring(1);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + servicio);
            this.Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }
    }
}
