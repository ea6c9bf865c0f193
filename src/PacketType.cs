/// <summary>
/// The first byte of every network packet. Both devices run the same build, so the numbers only
/// have to stay fixed within a version (the GameVersion packet guards against mixed versions).
/// </summary>
public enum PacketType : byte
{
    UserName = 1,
    GameVersion = 2,
    PlayerReady = 3,
    StartGame = 4,
    SelectWarlord = 5,
    SelectRune = 6,
    SpawnCreature = 7,
    MoveCreature = 8,
    AttackWithCreature = 9,
    CastRune = 10,
    EndTurn = 11,
    SetResourceGrid = 12
}
