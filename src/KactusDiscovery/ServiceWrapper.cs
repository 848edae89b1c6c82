namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a WCF channel of contract T to the application server at net.tcp://{valueA}/{valueB}:
    /// valueA is the server's host:port, valueB the service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            // The contract requires a session, which net.tcp carries; no Windows credentials.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
            // The factory serves this channel alone, so it is released when the channel is.
            ((ICommunicationObject)Channel).Closed += (sender, e) => factory.Abort();
        }

        /// <summary>
        /// The channel proxy; it implements IClientChannel too.
        /// </summary>
        public T Channel { get; private set; }
    }
}
