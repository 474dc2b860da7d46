/*
 * Casts equipment-status packets to Net_OnEquipmentStatus and passes them straight to the static
 * OnEquipmentStatus event, with no logging.
 */
using System;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnEquipmentStatus)]
    public class OnEquipmentStatusHandler : IPacketHandler
    {
        public static event Action<Net_OnEquipmentStatus> OnEquipmentStatus;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            OnEquipmentStatus?.Invoke((Net_OnEquipmentStatus)iNetPacket);
        }
    }
}
