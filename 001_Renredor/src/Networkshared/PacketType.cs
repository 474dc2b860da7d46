namespace NetworkShared
{
    /// <summary>
    /// Byte-backed, so every value must fit in 0–255, and OnAnimation already takes 255. Numbers
    /// are not grouped by direction, and C# allows two members to share a value, so check a new
    /// number against every existing one.
    /// </summary>
    public enum PacketType : byte
    {
        /// <summary>
        /// 0 is unassigned, so default(PacketType) names no packet.
        /// </summary>
        AuthRequest = 1,

        CreateCharacterRequest = 90,
        CreateAccountRequest = 80,
        CharacterListRequest = 20, // New packet for requesting character list

        ServerStatusRequest = 3,
        ExperienceRequest = 4,
        MovementRequest = 5,
        RotationRequest = 9,
        DamageRequest = 19,
        SceneNpcStatusRequest = 21,

        SceneItemStatusRequest = 16,
        SceneCreatureStatusRequest = 13,
        ItemStatusRequest = 18,
        ItemPickUpRequest = 17,

        CharacterSelectionRequest = 22, // New packet for character selection
        HealthRequest = 23, //newPacket
        ManaRequest = 15, //newPacket
        CharacterAttributeRequest = 14,
        AnimationRequest = 25,
        CreateSceneCreatureRequest = 51,
        DeleteSceneEntityRequest = 53,
        EquipmentStatusRequest = 55, // New packet
        MapRequest = 26, // New packet for a map chunk request

        OnAuth = 100,
        OnAuthFail = 101,
        OnCreateSceneNpc = 89,

        OnCreateCharacter = 91,
        OnCreateAccount = 81,
        CharacterListResponse = 200, // New packet for character list response

        OnServerStatus = 102,
        OnExperience = 103,
        OnMovement = 104,
        OnExperienceFail = 105,
        OnPositionCorrection = 106,
        OnServerMessage = 107,
        OnContainerContent = 108,
        OnRotation = 109,
        OnMapInfo = 110,
        OnMapChunk = 111,

        OnDamage = 190,

        OnSceneNpcStatus = 210,

        OnSceneItemStatus = 160,
        OnSceneCreatureStatus = 130,
        OnItemStatus = 180,
        OnItemPickUp = 170,

        CharacterSelectionResponse = 220, // New packet for character selection response
        OnHealth = 230, //newPacket
        OnMana = 150, //newPacket
        OnCharacterAttribute = 140, //newPacket
        OnSceneChange = 240,
        OnAnimation = 255,
        OnCreateSceneCreature = 52,
        OnDeleteSceneEntity = 54,
        OnEquipmentStatus = 56, // New packet response
    }
}
