using LiteNetLib.Utils;
using System;

namespace NetworkShared
{
    /// <summary>
    /// Defines the contract for all network packets in the system
    /// </summary>
    public interface INetPacket : INetSerializable
    {
        /// <summary>
        /// Gets the unique type identifier for this packet
        /// </summary>
        PacketType Type { get; }
    }
}
