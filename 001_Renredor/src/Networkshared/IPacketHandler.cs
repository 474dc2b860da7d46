namespace NetworkShared
{
    /// <summary>
    /// Interface for packet handlers on both client and server
    /// </summary>
    public interface IPacketHandler
    {
        /// <summary>
        /// Handle an incoming packet
        /// </summary>
        /// <param name="iNetPacket">The packet to handle</param>
        /// <param name="connectionId">The connection ID of the sender</param>
        void Handle(INetPacket iNetPacket, int connectionId);
    }
}
