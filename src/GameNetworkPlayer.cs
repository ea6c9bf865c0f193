/// <summary>
/// A player of the network service: the signed-in local player or a match participant.
/// </summary>
public class GameNetworkPlayer
{
    // The service's id: the player id for the local player, the participant id for others.
    public string ID { get; set; }
    // The player's number in the match (1 or 2); 0 outside a match.
    public int PlayerID { get; set; }
    // The name shown in the match; the peer sends it in a UserName packet.
    public string UserName { get; set; }
    // The name shown in the sign-in panel.
    public string DisplayName { get; set; }
    public bool IsReady { get; set; }

    public GameNetworkPlayer()
    {
        ID = string.Empty;
        UserName = string.Empty;
        DisplayName = string.Empty;
    }

    public GameNetworkPlayer(string id, int playerID, string displayName)
    {
        ID = id;
        PlayerID = playerID;
        UserName = displayName;
        DisplayName = displayName;
    }

    public GameNetworkPlayer(string id, string displayName, string userName)
    {
        ID = id;
        UserName = userName;
        DisplayName = displayName;
    }
}
