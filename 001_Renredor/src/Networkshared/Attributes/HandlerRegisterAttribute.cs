using System;

namespace NetworkShared.Attributes
{
    /// <summary>
    /// Marks an IPacketHandler as the handler of one PacketType, so the client can find it by
    /// reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HandlerRegisterAttribute : Attribute
    {
        public PacketType PacketType { get; }

        public HandlerRegisterAttribute(PacketType packetType)
        {
            PacketType = packetType;
        }
    }
}
