// Stand-in for Photon PUN (classic 1.x): rooms as a client sees them (RoomInfo in the lobby's room list, Room once
// joined), RoomOptions, TypedLobby, FriendInfo and PhotonPlayer. The relay stand-in keeps the real state.
using ExitGames.Client.Photon;
using UnityEngine;

public class RoomInfo
{
    internal int playerCount;
    internal byte maxPlayers;
    internal bool isOpen = true, isVisible = true;

    public string Name { get; internal set; }
    public int PlayerCount => playerCount;
    public byte MaxPlayers => maxPlayers;
    /// <summary>In the lobby's list: only the properties the room lists for the lobby. In a joined room: all of them.</summary>
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();

    public override string ToString() => Name + " (" + playerCount + "/" + maxPlayers + (isOpen ? "" : ", closed") + (isVisible ? "" : ", hidden") + ")";
}

public class Room : RoomInfo
{
    internal bool cleanupCacheOnLeave = true;

    /// <summary>A hidden room is not in the lobby's list; it can be joined by name.</summary>
    public bool IsVisible
    {
        get => isVisible;
        set { if (isVisible == value) return; isVisible = value; PhotonNetwork.SendRoomState(this); }
    }

    /// <summary>Merges the properties (a null value removes the key) here and on the relay, which passes them to the
    /// others; everyone gets OnPhotonCustomRoomPropertiesChanged. With expectedValues the relay applies them only if
    /// its current values equal those, and then tells everyone, this client included.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        if (PhotonNetwork.room != this) { Debug.LogWarning("SetCustomProperties: room '" + Name + "' is not the joined room."); return; }
        var strings = PhotonNetwork.StringKeys(propertiesToSet);
        bool checkFirst = expectedValues != null && expectedValues.Count > 0;
        if (!checkFirst) PhotonNetwork.MergeInto(CustomProperties, strings);
        PhotonNetwork.SendRoomProperties(strings, checkFirst ? expectedValues : null);
        if (!checkFirst) PhotonNetwork.Raise("OnPhotonCustomRoomPropertiesChanged", strings);
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible { get; set; } = true;
    public bool IsOpen { get; set; } = true;
    /// <summary>True: when a player leaves, the relay drops the instantiations and buffered RPCs that player sent, and
    /// the others destroy that player's network objects.</summary>
    public bool CleanupCacheOnLeave { get; set; } = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom => IsOnline && !string.IsNullOrEmpty(Room);
    public override string ToString() => Name + (IsInRoom ? " in room " + Room : IsOnline ? " online" : " offline");
}

public class PhotonPlayer
{
    internal int id;
    internal string nickName = "";
    readonly bool isLocalPlayer;

    internal PhotonPlayer(bool isLocal, int actorId, string name)
    {
        isLocalPlayer = isLocal;
        id = actorId;
        nickName = name ?? "";
    }

    /// <summary>The actor number in the current room (-1 for the local player outside a room).</summary>
    public int ID => id;
    public bool IsLocal => isLocalPlayer;
    public bool IsMasterClient => PhotonNetwork.room != null && PhotonNetwork.MasterId == id;

    /// <summary>Only the local player's name can be set; the relay passes it on to the room and to FindFriends.</summary>
    public string NickName
    {
        get => nickName;
        set
        {
            if (!isLocalPlayer) { Debug.LogError("NickName: only the local player's name can be set."); return; }
            if (value == nickName) return;
            nickName = value ?? "";
            PhotonNetwork.SendNickName(nickName);
        }
    }

    /// <summary>The player's properties. The local table may be filled directly; it goes to the room on join.</summary>
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();

    /// <summary>Merges the properties (a null value removes the key). Outside a room only locally (they go along on the
    /// next join); in a room also on the relay, which passes them to the others, and everyone gets
    /// OnPhotonPlayerPropertiesChanged(object[] { player, properties }). With expectedValues the relay applies them only if
    /// its current values equal those, and then tells everyone, this client included.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        var strings = PhotonNetwork.StringKeys(propertiesToSet);
        bool inRoom = PhotonNetwork.room != null && (isLocalPlayer || PhotonNetwork.FindPlayer(id) == this);
        bool checkFirst = inRoom && expectedValues != null && expectedValues.Count > 0;
        if (!checkFirst) PhotonNetwork.MergeInto(CustomProperties, strings);
        if (!inRoom) return;
        PhotonNetwork.SendPlayerProperties(this, strings, checkFirst ? expectedValues : null);
        if (!checkFirst) PhotonNetwork.Raise("OnPhotonPlayerPropertiesChanged", new object[] { this, strings });
    }

    public override bool Equals(object obj) => obj is PhotonPlayer other && other.id == id;
    public override int GetHashCode() => id;
    public override string ToString() => nickName + " (actor " + id + (IsMasterClient ? ", master" : "") + ")";
}
