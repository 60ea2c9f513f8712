namespace zenraLix.Logging.NLogSetup.Targets.Tcp
{
    /// <summary>
    /// The TCP client configuration, which is common for all TCP based targets.
    ///
    /// Not the cleanest implementation, but this inheritence approach simplifies
    /// registering all the NLog target configuration.
    /// </summary>
    public interface ITcpTarget
    {
        /// <summary>
        /// The host name of the target
        /// </summary>
        string Host { get; set; }

        /// <summary>
        /// Disable Nagle
        /// </summary>
        bool NoDelay { get; set; }

        /// <summary>
        /// The target port
        /// </summary>
        int Port { get; set; }

        /// <summary>
        /// TCP receive buffer size
        /// </summary>
        int ReceiveBufferSize { get; set; }

        /// <summary>
        /// TCP receive timeout in ms
        /// </summary>
        int ReceiveTimeout { get; set; }

        /// <summary>
        /// TCP send buffer size
        /// </summary>
        int SendBufferSize { get; set; }

        /// <summary>
        /// TCP send timeout in ms
        /// </summary>
        int SendTimeout { get; set; }
    }
}
