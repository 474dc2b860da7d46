/*
 * Relays server position corrections, cast to Net_OnPositionCorrection, to subscribers of the
 * static OnPositionCorrection event; applying the correction to any object is up to them.
 */
using System;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Networkshared.Extensions;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnPositionCorrection)]
    public class OnPositionCorrectionHandler : IPacketHandler
    {
        public static event Action<Net_OnPositionCorrection> OnPositionCorrection;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnPositionCorrection response = (Net_OnPositionCorrection)iNetPacket;
            OnPositionCorrection?.Invoke(response);
        }
    }
}
