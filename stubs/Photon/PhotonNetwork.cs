// Stand-in for Photon PUN (classic 1.x) PhotonNetwork: instead of the Photon Cloud it talks to the relay stand-in
// (stubs/Servers/Relay) at the setting PHOTON_RELAY ("host:port", default 127.0.0.1:5055). It joins the lobby on
// connect, creates/joins/leaves rooms, keeps room and player properties, sends RPCs, instantiations, destroys and
// OnPhotonSerializeView streams, and raises PUN's callbacks by message name on every active MonoBehaviour. The
// connection is served once per frame by an engine frame hook, on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using StubEngine;
using StubPhoton.Net;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// PUN's DisconnectCause has many more values (timeouts, server-side disconnects and others); this
/// stub only ever raises these two.
/// </summary>
public enum DisconnectCause { ExceptionOnConnect, Exception }

public static class PhotonNetwork
{
    internal const int MaxViewIds = 1000;
    /// <summary>How long a message for a view or scene that is not there yet is kept before it is given up (seconds).</summary>
    const double HoldSeconds = 5.0;

    enum State { Disconnected, Connecting, OnMaster, JoiningLobby, InLobby, Joining, Joined, Leaving }

    static readonly Stopwatch clock = Stopwatch.StartNew();
    static readonly Action pumpHook = Pump;
    static Link link;
    static State state = State.Disconnected;
    static bool joinedFromLobby;
    static string gameVersion = "";
    static PhotonPlayer localPlayer = new PhotonPlayer(true, -1, "");
    static Room currentRoom;
    static readonly SortedDictionary<int, PhotonPlayer> actors = new SortedDictionary<int, PhotonPlayer>();
    static int masterId;
    static RoomInfo[] roomList = new RoomInfo[0];
    static readonly List<JsonObject> outgoing = new List<JsonObject>();
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly List<Held> held = new List<Held>();
    static int lastScanFrame = -1;
    static int lastPlayerSubId, lastSceneSubId;
    static bool levelLoading;
    static int dispatchFromFrame;
    static double lastFlush, lastSerialize, lastPing = double.NegativeInfinity;
    static int roundTrip;
    static double serverOffsetMs;

    sealed class Held { public JsonObject ev; public int from; public int ts; public double since; }

    static PhotonNetwork() => ClientValues.Install();

    // ------------------------------------------------------------------ settings and state the game reads

    /// <summary>How often per second queued messages go out.</summary>
    public static int sendRate { get; set; } = 20;
    /// <summary>How often per second OnPhotonSerializeView runs for the views this client controls.</summary>
    public static int sendRateOnSerialize { get; set; } = 10;
    /// <summary>Kept only: the stand-in's program never goes to the background.</summary>
    public static float BackgroundTimeout { get; set; } = 60f;

    public static bool connected => state != State.Disconnected && state != State.Connecting;
    /// <summary>As in PUN, the client counts as in the lobby until the relay has answered a create or join.</summary>
    public static bool insideLobby => state == State.InLobby || (state == State.Joining && joinedFromLobby);
    public static PhotonPlayer player => localPlayer;
    public static Room room => state == State.Joined ? currentRoom : null;
    public static PhotonPlayer[] playerList => state == State.Joined ? actors.Values.ToArray() : new PhotonPlayer[0];
    public static PhotonPlayer[] otherPlayers => state == State.Joined ? actors.Values.Where(p => !p.IsLocal).ToArray() : new PhotonPlayer[0];
    public static bool isMasterClient => state == State.Joined && masterId == localPlayer.ID;
    /// <summary>The result of the last FindFriends.</summary>
    public static List<FriendInfo> Friends { get; internal set; }

    internal static int MasterId => masterId;

    /// <summary>Round-trip time to the relay in milliseconds (measured every second).</summary>
    public static int GetPing() => roundTrip;

    public static RoomInfo[] GetRoomList() => (RoomInfo[])roomList.Clone();

    // ------------------------------------------------------------------ connection

    /// <summary>Connects to the relay and joins its lobby: OnConnectedToPhoton, then OnJoinedLobby and
    /// OnReceivedRoomListUpdate. Players only meet others with the same gameVersion.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != State.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings: already " + state + "; call Disconnect first.");
            return false;
        }
        PhotonNetwork.gameVersion = gameVersion ?? "";
        Engine.AddFrameHook(pumpHook);
        WatchSceneLoads();
        state = State.Connecting;
        // No app id or server settings are read; after the relay's welcome the lobby is always
        // joined (see Handle), whereas PUN joins it only while autoJoinLobby is set.
        link = new Link(new JsonObject { ["op"] = "hello", ["kind"] = "pun", ["version"] = PhotonNetwork.gameVersion, ["nick"] = localPlayer.NickName });
        return true;
    }

    /// <summary>Closes the connection (the relay takes the player out of its room) and forgets everything: rooms,
    /// players, the local player's name and properties, views, queued messages. OnDisconnectedFromPhoton follows on the
    /// next frame. A later ConnectUsingSettings starts from scratch.</summary>
    public static void Disconnect()
    {
        bool wasConnected = state != State.Disconnected;
        if (link != null) { Flush(); link.Close(); }
        if (state == State.Joined && currentRoom != null && currentRoom.cleanupCacheOnLeave) DestroyAllInstantiated();
        ResetState();
        localPlayer = new PhotonPlayer(true, -1, "");
        views.Clear();
        lastPlayerSubId = lastSceneSubId = 0;
        if (wasConnected) Engine.Post(() => Raise("OnDisconnectedFromPhoton"));
    }

    static void ResetState()
    {
        link = null;
        state = State.Disconnected;
        currentRoom = null;
        actors.Clear();
        masterId = 0;
        localPlayer.id = -1;
        roomList = new RoomInfo[0];
        Friends = null;
        outgoing.Clear();
        held.Clear();
        levelLoading = false;
        dispatchFromFrame = 0;
        roundTrip = 0;
        lastPing = double.NegativeInfinity;
    }

    static void ConnectionGone(JsonObject m)
    {
        bool established = state != State.Connecting;
        Debug.LogWarning("PhotonNetwork: " + (string)m["error"]);
        if (state == State.Joined && currentRoom != null && currentRoom.cleanupCacheOnLeave) DestroyAllInstantiated();
        ResetState();
        if (established) Raise("OnConnectionFail", DisconnectCause.Exception);
        else Raise("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
        Raise("OnDisconnectedFromPhoton");
    }

    // ------------------------------------------------------------------ rooms

    /// <summary>OnCreatedRoom and OnJoinedRoom, or OnPhotonCreateRoomFailed(object[] { short code, string message }).
    /// The local player's name and properties (also those put into player.CustomProperties directly) go along.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // typedLobby is ignored in this stub, whereas PUN lists the new room in that lobby; here
        // there is only the relay's one lobby.
        if (!ReadyForRoomOperation("CreateRoom")) return false;
        roomOptions = roomOptions ?? new RoomOptions();
        var lobbyKeys = new JsonArray();
        foreach (string k in roomOptions.CustomRoomPropertiesForLobby ?? new string[0]) lobbyKeys.Add(k);
        JsonNode props;
        try { props = Typed.Encode(StringKeys(roomOptions.CustomRoomProperties ?? new Hashtable())); }
        catch (ArgumentException ex) { Debug.LogError("CreateRoom: " + ex.Message); return false; }
        var m = new JsonObject
        {
            ["op"] = "create", ["name"] = roomName, ["max"] = (int)roomOptions.MaxPlayers, ["open"] = roomOptions.IsOpen,
            ["visible"] = roomOptions.IsVisible, ["cleanup"] = roomOptions.CleanupCacheOnLeave, ["lobbyKeys"] = lobbyKeys, ["props"] = props,
        };
        return SendJoin(m);
    }

    /// <summary>OnJoinedRoom, or OnPhotonJoinRoomFailed(object[] { short code, string message }) when the room does not
    /// exist, is closed or is full.</summary>
    public static bool JoinRoom(string roomName)
    {
        if (!ReadyForRoomOperation("JoinRoom")) return false;
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom: no room name given."); return false; }
        return SendJoin(new JsonObject { ["op"] = "join", ["name"] = roomName });
    }

    static bool ReadyForRoomOperation(string what)
    {
        if (state == State.OnMaster || state == State.InLobby) return true;
        Debug.LogError(what + ": not possible now (" + state + "); rooms can be created or joined from the lobby (after OnJoinedLobby).");
        return false;
    }

    static bool SendJoin(JsonObject m)
    {
        try { m["playerProps"] = Typed.Encode(StringKeys(localPlayer.CustomProperties)); }
        catch (ArgumentException ex) { Debug.LogError(m["op"] + ": player property " + ex.Message); return false; }
        m["nick"] = localPlayer.NickName;
        joinedFromLobby = state == State.InLobby;
        state = State.Joining;
        Send(m);
        return true;
    }

    /// <summary>OnLeftRoom, then the client joins the lobby again (OnJoinedLobby).</summary>
    public static bool LeaveRoom()
    {
        if (state != State.Joined) { Debug.LogWarning("LeaveRoom: not in a room (" + state + ")."); return false; }
        if (currentRoom.cleanupCacheOnLeave) DestroyAllInstantiated();
        LeftRoomCleanup();
        state = State.Leaving;
        Send(new JsonObject { ["op"] = "leave" });
        return true;
    }

    static void LeftRoomCleanup()
    {
        currentRoom = null;
        actors.Clear();
        masterId = 0;
        localPlayer.id = -1;
        held.Clear();
        foreach (var id in views.Keys.Where(id => id >= MaxViewIds).ToList()) views.Remove(id);
    }

    /// <summary>Asks the relay which of these players (by nick name) are online and in which room: OnUpdatedFriendList,
    /// then Friends holds the answer. Only outside rooms.</summary>
    public static bool FindFriends(string[] friendsToFind)
    {
        // PUN looks friends up by their user ids; this stub sends the names to the relay as nick
        // names.
        if (state != State.OnMaster && !insideLobby) { Debug.LogError("FindFriends: only possible from the lobby, not now (" + state + ")."); return false; }
        if (friendsToFind == null || friendsToFind.Length == 0) return false;
        var names = new JsonArray();
        foreach (string n in friendsToFind) names.Add(n);
        Send(new JsonObject { ["op"] = "findFriends", ["names"] = names });
        return true;
    }

    /// <summary>Loads the scene; incoming messages wait until it has loaded, so that they reach its objects.</summary>
    public static void LoadLevel(string levelName)
    {
        levelLoading = true;
        WatchSceneLoads();
        SceneManager.LoadScene(levelName);
        if (Engine.PendingScene != levelName) levelLoading = false; // the engine did not accept the scene
    }

    static void WatchSceneLoads()
    {
        Engine.SceneLoaded -= OnSceneLoaded;
        Engine.SceneLoaded += OnSceneLoaded;
    }

    /// <summary>After any scene load, messages wait one more frame: in the engine the new scene's Start methods run
    /// before PUN takes messages in its Update.</summary>
    static void OnSceneLoaded(string name)
    {
        levelLoading = false;
        dispatchFromFrame = Time.frameCount + 2;
    }

    /// <summary>Incoming messages wait (PUN's paused message queue); so does serialisation.</summary>
    static bool paused => levelLoading || (Time.frameCount < dispatchFromFrame && dispatchFromFrame - Time.frameCount <= 2);

    // ------------------------------------------------------------------ instantiate / destroy

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group) =>
        Instantiate(prefabName, position, rotation, group, null);

    /// <summary>Makes a copy of the Resources prefab here and on every other client (late joiners get it from the
    /// relay's buffer). Its PhotonViews get ids actorId*1000+n, this player as owner and the data as instantiationData.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data) =>
        NetworkInstantiate(prefabName, position, rotation, group, data, false);

    /// <summary>Like Instantiate, but the object belongs to the room (owner 0, controlled by the master client) and stays
    /// when its creator leaves. Only the master client may call it.</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (state == State.Joined && !isMasterClient)
        {
            Debug.LogError("InstantiateSceneObject(" + prefabName + "): only the master client may make room objects; " + localPlayer + " is not it.");
            return null;
        }
        return NetworkInstantiate(prefabName, position, rotation, group, data, true);
    }

    static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data, bool sceneObject)
    {
        if (state != State.Joined)
        {
            Debug.LogError("Instantiate(" + prefabName + "): not in a room (" + state + ").");
            return null;
        }
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) { Debug.LogError("Instantiate(" + prefabName + "): Resources has no such prefab."); return null; }
        int count = prefab.GetComponentsInChildren<PhotonView>(true).Length;
        if (count == 0) { Debug.LogError("Instantiate(" + prefabName + "): the prefab has no PhotonView."); return null; }
        JsonNode encodedData;
        try { encodedData = Typed.Encode(data); }
        catch (ArgumentException ex) { Debug.LogError("Instantiate(" + prefabName + "): instantiation data: " + ex.Message); return null; }
        int owner = sceneObject ? 0 : localPlayer.ID;
        var ids = new int[count];
        for (int i = 0; i < count; i++) ids[i] = AllocateViewId(owner);
        int ts = ServerTime;
        var go = Spawn(prefab, prefabName, position, rotation, group, data, ids, owner, localPlayer, ts);
        var idArray = new JsonArray();
        foreach (int id in ids) idArray.Add(id);
        var ev = new JsonObject
        {
            ["k"] = "inst", ["prefab"] = prefabName, ["pos"] = Typed.Encode(position), ["rot"] = Typed.Encode(rotation),
            ["group"] = group, ["data"] = encodedData, ["ids"] = idArray, ["owner"] = owner, ["scene"] = SceneManager.GetActiveScene().name,
        };
        SendEvent(ev, "others", buffer: true, roomOwned: sceneObject);
        return go;
    }

    static int AllocateViewId(int owner)
    {
        for (int tries = 0; tries < MaxViewIds - 1; tries++)
        {
            int sub;
            if (owner == 0) sub = lastSceneSubId = lastSceneSubId % (MaxViewIds - 1) + 1;
            else sub = lastPlayerSubId = lastPlayerSubId % (MaxViewIds - 1) + 1;
            int id = owner * MaxViewIds + sub;
            if (FindView(id) == null) return id;
        }
        throw new InvalidOperationException("no free PhotonView id left for actor " + owner);
    }

    /// <summary>Copies the prefab with its views numbered, owned and given their data before they wake (as PUN does,
    /// by stamping the prefab for the moment of the copy), then calls OnPhotonInstantiate(PhotonMessageInfo).</summary>
    static GameObject Spawn(GameObject prefab, string prefabName, Vector3 position, Quaternion rotation, int group, object[] data, int[] ids, int owner, PhotonPlayer sender, int ts)
    {
        var prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        if (prefabViews.Length != ids.Length)
        {
            Debug.LogError("Instantiate(" + prefabName + "): the prefab here has " + prefabViews.Length + " PhotonViews, the sender's had " + ids.Length + ".");
            return null;
        }
        GameObject go;
        try
        {
            for (int i = 0; i < ids.Length; i++) Stamp(prefabViews[i], ids[i], owner, group, data, ids[0]);
            go = Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            foreach (var pv in prefabViews) Stamp(pv, 0, 0, 0, null, 0);
        }
        var copies = go.GetComponentsInChildren<PhotonView>(true);
        foreach (var v in copies)
        {
            v.instantiatedRoot = go;
            RegisterView(v);
        }
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(sender, ts, copies[0]), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    static void Stamp(PhotonView v, int id, int owner, int group, object[] data, int instantiationId)
    {
        // The group is only stored on the view; this stub never filters RPCs or serialisation by
        // interest group, whereas PUN sends a view's messages in its group.
        v.viewIdField = id; v.ownerId = owner; v.group = group; v.instantiationDataField = data; v.instantiationId = instantiationId;
    }

    /// <summary>Removes an instantiated object here and on every other client, and its instantiation and buffered RPCs
    /// from the relay. Outside a room the object is only destroyed here. An object without a PhotonView is not
    /// destroyed (error), nor one this client does not control.</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) { Debug.LogError("PhotonNetwork.Destroy: the object is null."); return; }
        var targetViews = targetGo.GetComponentsInChildren<PhotonView>(true);
        if (targetViews.Length == 0) { Debug.LogError("PhotonNetwork.Destroy(" + targetGo.name + "): not destroyed, the object has no PhotonView."); return; }
        if (state != State.Joined) { DestroyLocal(targetGo, targetViews); return; }
        var first = targetViews[0];
        if (!first.isMine) { Debug.LogError("PhotonNetwork.Destroy(" + targetGo.name + "): not destroyed, this client does not control " + first + " (only its owner does, or the master client once the owner has left)."); return; }
        if (first.instantiationId < 1) { Debug.LogError("PhotonNetwork.Destroy(" + targetGo.name + "): not destroyed, " + first + " was not made by PhotonNetwork.Instantiate."); return; }
        var ids = new JsonArray();
        foreach (var v in targetViews) ids.Add(v.viewIdField);
        SendEvent(new JsonObject { ["k"] = "destroy", ["inst"] = first.instantiationId, ["ids"] = ids }, "others", buffer: false, roomOwned: false);
        DestroyLocal(targetGo, targetViews);
    }

    static void DestroyLocal(GameObject go, PhotonView[] goViews)
    {
        foreach (var v in goViews) UnregisterView(v);
        Object.Destroy(go);
    }

    static void DestroyAllInstantiated()
    {
        foreach (var v in views.Values.Where(v => v != null && v.instantiationId > 0 && v.instantiatedRoot != null).ToList())
            Object.Destroy(v.instantiatedRoot);
    }

    static void DestroyObjectsOf(int actor)
    {
        foreach (var v in views.Values.Where(v => v != null && v.instantiationId > 0 && v.ownerId == actor && v.instantiatedRoot != null).ToList())
        {
            foreach (var x in v.instantiatedRoot.GetComponentsInChildren<PhotonView>(true)) UnregisterView(x);
            Object.Destroy(v.instantiatedRoot);
        }
    }

    // ------------------------------------------------------------------ views

    internal static void RegisterView(PhotonView v)
    {
        if (v == null || v.viewIdField == 0 || v.gameObject == null) return;
        if (views.TryGetValue(v.viewIdField, out var other) && other != null && !ReferenceEquals(other, v) && other.gameObject != null && other.gameObject.activeInHierarchy)
            Debug.LogWarning("PhotonView id " + v.viewIdField + " is used twice: " + other + " and " + v);
        views[v.viewIdField] = v;
    }

    internal static void UnregisterView(PhotonView v)
    {
        if (views.TryGetValue(v.viewIdField, out var known) && ReferenceEquals(known, v)) views.Remove(v.viewIdField);
    }

    /// <summary>The live view with this id (views on inactive objects count).</summary>
    internal static PhotonView FindView(int id)
    {
        if (views.TryGetValue(id, out var v))
        {
            if (v != null && v.viewIdField == id) return v;
            views.Remove(id);
        }
        if (lastScanFrame == Time.frameCount) return null;
        lastScanFrame = Time.frameCount;
        foreach (var go in Engine.AllGameObjects(true))
            foreach (var pv in go.GetComponents<PhotonView>())
                if (pv.viewIdField != 0 && !views.ContainsKey(pv.viewIdField)) views[pv.viewIdField] = pv;
        return views.TryGetValue(id, out v) ? v : null;
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        if (id == localPlayer.ID) return localPlayer;
        return actors.TryGetValue(id, out var p) ? p : null;
    }

    // ------------------------------------------------------------------ RPC

    internal static void SendRpc(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] parameters)
    {
        parameters = parameters ?? new object[0];
        if (view.viewIdField == 0) { Debug.LogError("RPC \"" + methodName + "\" on " + view.gameObject.name + ": the PhotonView has no view id."); return; }
        if (state != State.Joined) { Debug.LogWarning("RPC \"" + methodName + "\": not in a room, so it goes nowhere."); return; }
        JsonNode args;
        try { args = Typed.Encode(parameters); }
        catch (ArgumentException ex) { Debug.LogError("RPC \"" + methodName + "\": " + ex.Message); return; }
        var ev = new JsonObject { ["k"] = "rpc", ["view"] = view.viewIdField, ["m"] = methodName, ["args"] = args };
        int now = ServerTime;
        if (targetPlayer != null)
        {
            if (targetPlayer.ID == localPlayer.ID) ExecuteRpc(view, methodName, parameters, localPlayer, now);
            else SendEvent(ev, "actor", false, false, targetPlayer.ID);
            return;
        }
        switch (target)
        {
            case PhotonTargets.All: ExecuteRpc(view, methodName, parameters, localPlayer, now); SendEvent(ev, "others", false, false); break;
            case PhotonTargets.Others: SendEvent(ev, "others", false, false); break;
            case PhotonTargets.MasterClient:
                if (isMasterClient) ExecuteRpc(view, methodName, parameters, localPlayer, now);
                else SendEvent(ev, "master", false, false);
                break;
            case PhotonTargets.AllBuffered: ExecuteRpc(view, methodName, parameters, localPlayer, now); SendEvent(ev, "others", true, false); break;
            case PhotonTargets.OthersBuffered: SendEvent(ev, "others", true, false); break;
            case PhotonTargets.AllViaServer: SendEvent(ev, "all", false, false); break;
            case PhotonTargets.AllBufferedViaServer: SendEvent(ev, "all", true, false); break;
        }
    }

    static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();

    static MethodInfo[] RpcMethods(Type t, string name)
    {
        if (rpcMethods.TryGetValue((t, name), out var found)) return found;
        var list = new List<MethodInfo>();
        for (Type x = t; x != null && x != typeof(UnityEngine.MonoBehaviour); x = x.BaseType)
            list.AddRange(x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == name && m.IsDefined(typeof(PunRPC), true)));
        return rpcMethods[(t, name)] = list.ToArray();
    }

    static bool ArgumentsFit(ParameterInfo[] ps, object[] args, int n)
    {
        for (int i = 0; i < n; i++)
        {
            Type p = ps[i].ParameterType;
            object a = args[i];
            if (a == null) { if (p.IsValueType && Nullable.GetUnderlyingType(p) == null) return false; continue; }
            if (p.IsInstanceOfType(a)) continue;
            if (p.IsEnum && Enum.GetUnderlyingType(p) == a.GetType()) continue;
            return false;
        }
        return true;
    }

    /// <summary>Calls the [PunRPC] method of that name on every MonoBehaviour of the view's GameObject (a trailing
    /// PhotonMessageInfo parameter gets the info; an IEnumerator result runs as a coroutine).</summary>
    static void ExecuteRpc(PhotonView view, string methodName, object[] args, PhotonPlayer sender, int ts)
    {
        var info = new PhotonMessageInfo(sender, ts, view);
        bool called = false;
        foreach (var behaviour in view.gameObject.GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (var m in RpcMethods(behaviour.GetType(), methodName))
            {
                var ps = m.GetParameters();
                object[] callArgs;
                if (ps.Length == args.Length && ArgumentsFit(ps, args, args.Length)) callArgs = args;
                else if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) && ArgumentsFit(ps, args, args.Length))
                    callArgs = args.Concat(new object[] { info }).ToArray();
                else continue;
                for (int i = 0; i < args.Length; i++)
                    if (callArgs[i] != null && ps[i].ParameterType.IsEnum && !ps[i].ParameterType.IsInstanceOfType(callArgs[i]))
                        callArgs[i] = Enum.ToObject(ps[i].ParameterType, callArgs[i]);
                called = true;
                try
                {
                    object result = m.Invoke(behaviour, callArgs);
                    if (result is IEnumerator routine) behaviour.StartCoroutine(routine);
                }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                break;
            }
        }
        if (!called)
            Debug.LogError("RPC \"" + methodName + "\" on view " + view.viewIdField + ": no [PunRPC] method of that name on " + view.gameObject.name + " takes "
                + args.Length + " argument(s) of types " + string.Join(",", args.Select(a => a == null ? "null" : a.GetType().Name)));
    }

    // ------------------------------------------------------------------ serialisation

    static readonly Dictionary<Type, MethodInfo> serializeMethods = new Dictionary<Type, MethodInfo>();

    static MethodInfo SerializeMethod(Type t)
    {
        if (serializeMethods.TryGetValue(t, out var m)) return m;
        for (Type x = t; x != null && m == null; x = x.BaseType)
            m = x.GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }, null);
        return serializeMethods[t] = m;
    }

    static void RunObserved(PhotonView view, PhotonStream stream, PhotonMessageInfo info)
    {
        foreach (var c in view.ObservedComponents.ToList())
        {
            if (c == null) continue;
            var m = SerializeMethod(c.GetType());
            if (m == null)
            {
                if (!view.complainedAboutObserved) Debug.LogError("Observed component " + c.GetType().Name + " of " + view + " has no OnPhotonSerializeView(PhotonStream, PhotonMessageInfo).");
                view.complainedAboutObserved = true;
                continue;
            }
            try { m.Invoke(c, new object[] { stream, info }); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }
    }

    static void SerializeOwnedViews()
    {
        int ts = ServerTime;
        foreach (var view in views.Values.ToList())
        {
            // Unlike PUN, the view's synchronization option is never looked at: every active view
            // this client controls with observed components is serialised at each interval, with
            // no delta compression and nothing skipped when unchanged.
            if (view == null || view.ObservedComponents == null || view.ObservedComponents.Count == 0) continue;
            if (!view.gameObject.activeInHierarchy || !view.isMine) continue;
            var stream = new PhotonStream(true, null);
            RunObserved(view, stream, new PhotonMessageInfo(localPlayer, ts, view));
            if (stream.Count == 0) continue;
            JsonNode data;
            try { data = Typed.Encode(stream.ToArray()); }
            catch (ArgumentException ex) { Debug.LogError("OnPhotonSerializeView of " + view + ": " + ex.Message); continue; }
            SendEvent(new JsonObject { ["k"] = "ser", ["view"] = view.viewIdField, ["data"] = data }, "others", false, false);
        }
    }

    // ------------------------------------------------------------------ properties (used by Room and PhotonPlayer)

    internal static Hashtable StringKeys(Hashtable table)
    {
        var result = new Hashtable();
        foreach (var kv in table) if (kv.Key is string) result[kv.Key] = kv.Value;
        return result;
    }

    internal static void MergeInto(Hashtable target, IDictionary changes)
    {
        foreach (DictionaryEntry kv in changes)
        {
            if (!(kv.Key is string)) continue;
            if (kv.Value == null) target.Remove(kv.Key); else target[kv.Key] = kv.Value;
        }
    }

    internal static void SendRoomProperties(Hashtable props, Hashtable expected)
    {
        try
        {
            var m = new JsonObject { ["op"] = "roomProps", ["props"] = Typed.Encode(props) };
            if (expected != null) m["expected"] = Typed.Encode(StringKeys(expected));
            Send(m);
        }
        catch (ArgumentException ex) { Debug.LogError("Room.SetCustomProperties: " + ex.Message); }
    }

    internal static void SendPlayerProperties(PhotonPlayer target, Hashtable props, Hashtable expected)
    {
        try
        {
            var m = new JsonObject { ["op"] = "playerProps", ["actor"] = target.ID, ["props"] = Typed.Encode(props) };
            if (expected != null) m["expected"] = Typed.Encode(StringKeys(expected));
            Send(m);
        }
        catch (ArgumentException ex) { Debug.LogError("PhotonPlayer.SetCustomProperties: " + ex.Message); }
    }

    internal static void SendRoomState(Room r)
    {
        if (state == State.Joined && r == currentRoom) Send(new JsonObject { ["op"] = "roomState", ["open"] = r.isOpen, ["visible"] = r.isVisible });
    }

    internal static void SendNickName(string nick)
    {
        if (link != null) Send(new JsonObject { ["op"] = "nick", ["nick"] = nick });
    }

    // ------------------------------------------------------------------ callbacks

    internal static void Raise(string message) => Engine.SendToAll(message);
    internal static void Raise(string message, object argument) => Engine.SendToAll(message, argument);

    // ------------------------------------------------------------------ transport

    /// <summary>The relay's clock in milliseconds, as this client estimates it.</summary>
    static int ServerTime => (int)(clock.Elapsed.TotalMilliseconds + serverOffsetMs);

    static void Send(JsonObject m)
    {
        if (link != null) outgoing.Add(m);
    }

    static void SendEvent(JsonObject ev, string to, bool buffer, bool roomOwned, int actor = 0)
    {
        var m = new JsonObject { ["op"] = "ev", ["to"] = to, ["buffer"] = buffer, ["global"] = roomOwned, ["ev"] = ev };
        if (to == "actor") m["actor"] = actor;
        Send(m);
    }

    static void Flush()
    {
        if (link == null || outgoing.Count == 0) return;
        foreach (var m in outgoing) link.Send(m);
        outgoing.Clear();
    }

    /// <summary>The frame hook: takes the relay's messages (unless a level is loading), serialises the views this client
    /// controls, measures the ping and sends what is queued.</summary>
    static void Pump()
    {
        if (link == null) return;
        double now = clock.Elapsed.TotalMilliseconds;
        if (!paused) DeliverHeld(now);
        while (!paused && link != null && link.TryReceive(out var m))
        {
            try { Handle(m, now); }
            catch (Exception ex) { Debug.LogException(ex); }
        }
        if (link == null) return;
        if (state == State.Joined && !paused && now - lastSerialize >= 1000.0 / Math.Max(1, sendRateOnSerialize))
        {
            lastSerialize = now;
            SerializeOwnedViews();
        }
        if (connected && now - lastPing >= 1000.0)
        {
            lastPing = now;
            link.Send(new JsonObject { ["op"] = "ping", ["t"] = now });
        }
        if (now - lastFlush >= 1000.0 / Math.Max(1, sendRate))
        {
            lastFlush = now;
            Flush();
        }
    }

    static void Handle(JsonObject m, double now)
    {
        switch ((string)m["op"])
        {
            case "_failed":
            case "_closed":
                ConnectionGone(m);
                break;
            case "welcome":
                serverOffsetMs = (double)m["now"] - now;
                state = State.JoiningLobby;
                Raise("OnConnectedToPhoton");
                Send(new JsonObject { ["op"] = "joinLobby" });
                break;
            case "lobby":
                roomList = ReadRoomList(m["rooms"]);
                state = State.InLobby;
                Raise("OnJoinedLobby");
                Raise("OnReceivedRoomListUpdate");
                break;
            case "roomList":
                // The relay sends it only to lobby members; a join in flight from the lobby still counts.
                roomList = ReadRoomList(m["rooms"]);
                if (state == State.InLobby) Raise("OnReceivedRoomListUpdate");
                break;
            case "joined":
                OnJoined(m);
                break;
            case "joinFailed":
                state = joinedFromLobby ? State.InLobby : State.OnMaster;
                Raise((bool)m["create"] ? "OnPhotonCreateRoomFailed" : "OnPhotonJoinRoomFailed", new object[] { (short)(int)m["code"], (string)m["msg"] });
                break;
            case "left":
                state = State.JoiningLobby;
                Raise("OnLeftRoom");
                Send(new JsonObject { ["op"] = "joinLobby" });
                break;
            case "playerJoined":
                if (state != State.Joined) break;
                var joiner = ReadActor(m["actor"]);
                actors[joiner.ID] = joiner;
                currentRoom.playerCount = actors.Count;
                Raise("OnPhotonPlayerConnected", joiner);
                break;
            case "playerLeft":
                OnPlayerLeft(m);
                break;
            case "roomProps":
                if (state != State.Joined) break;
                var roomProps = (Hashtable)Typed.Decode(m["props"]);
                MergeInto(currentRoom.CustomProperties, roomProps);
                Raise("OnPhotonCustomRoomPropertiesChanged", roomProps);
                break;
            case "roomState":
                if (state != State.Joined) break;
                currentRoom.isOpen = (bool)m["open"];
                currentRoom.isVisible = (bool)m["visible"];
                break;
            case "playerProps":
                if (state != State.Joined) break;
                var target = FindPlayer((int)m["actor"]);
                if (target == null) break;
                var playerProps = (Hashtable)Typed.Decode(m["props"]);
                MergeInto(target.CustomProperties, playerProps);
                Raise("OnPhotonPlayerPropertiesChanged", new object[] { target, playerProps });
                break;
            case "nick":
                if (state == State.Joined && actors.TryGetValue((int)m["actor"], out var renamed) && !renamed.IsLocal) renamed.nickName = (string)m["nick"];
                break;
            case "ev":
                if (state != State.Joined) break;
                var h = new Held { ev = m["ev"].AsObject(), from = (int)m["from"], ts = (int)m["ts"], since = now };
                if (!TryDeliver(h, false)) held.Add(h);
                break;
            case "friends":
                Friends = m["list"].AsArray().Select(f => new FriendInfo { Name = (string)f["name"], IsOnline = (bool)f["online"], Room = (string)f["room"] ?? "" }).ToList();
                Raise("OnUpdatedFriendList");
                break;
            case "pong":
                double sent = (double)m["t"];
                roundTrip = (int)Math.Round(now - sent);
                serverOffsetMs = (double)m["now"] + (now - sent) / 2 - now;
                break;
            case "error":
                Debug.LogError("Photon relay: " + (string)m["msg"]);
                break;
        }
    }

    static RoomInfo[] ReadRoomList(JsonNode rooms) =>
        rooms.AsArray().Select(r => new RoomInfo
        {
            Name = (string)r["name"], playerCount = (int)r["count"], maxPlayers = (byte)(int)r["max"], isOpen = (bool)r["open"], isVisible = true,
            CustomProperties = (Hashtable)Typed.Decode(r["props"]),
        }).ToArray();

    static PhotonPlayer ReadActor(JsonNode a)
    {
        var p = new PhotonPlayer(false, (int)a["id"], (string)a["nick"]);
        p.CustomProperties = (Hashtable)Typed.Decode(a["props"]) ?? new Hashtable();
        return p;
    }

    static void OnJoined(JsonObject m)
    {
        var r = m["room"];
        currentRoom = new Room
        {
            Name = (string)r["name"], maxPlayers = (byte)(int)r["max"], isOpen = (bool)r["open"], isVisible = (bool)r["visible"],
            cleanupCacheOnLeave = (bool)r["cleanup"],
            CustomProperties = (Hashtable)Typed.Decode(r["props"]),
        };
        actors.Clear();
        localPlayer.id = (int)m["me"];
        foreach (var a in m["actors"].AsArray())
        {
            if ((int)a["id"] == localPlayer.ID) actors[localPlayer.ID] = localPlayer;
            else { var p = ReadActor(a); actors[p.ID] = p; }
        }
        masterId = (int)m["master"];
        currentRoom.playerCount = actors.Count;
        held.Clear();
        state = State.Joined;
        lastPlayerSubId = 0;
        if ((bool)m["created"]) Raise("OnCreatedRoom");
        Raise("OnJoinedRoom");
    }

    static void OnPlayerLeft(JsonObject m)
    {
        if (state != State.Joined) return;
        int id = (int)m["actor"];
        if (!actors.TryGetValue(id, out var leaver)) return;
        actors.Remove(id);
        currentRoom.playerCount = actors.Count;
        if (currentRoom.cleanupCacheOnLeave) DestroyObjectsOf(id);
        int newMaster = (int)m["master"];
        bool switched = newMaster != masterId;
        masterId = newMaster;
        if (switched) Raise("OnMasterClientSwitched", FindPlayer(newMaster));
        Raise("OnPhotonPlayerDisconnected", leaver);
    }

    // ------------------------------------------------------------------ events from other clients

    static void DeliverHeld(double now)
    {
        if (state != State.Joined) { held.Clear(); return; }
        for (int i = 0; i < held.Count && !paused && state == State.Joined;)
        {
            var h = held[i];
            bool done;
            try { done = TryDeliver(h, now - h.since > HoldSeconds * 1000); }
            catch (Exception ex) { Debug.LogException(ex); done = true; }
            if (done) held.Remove(h); else i++;
        }
    }

    /// <summary>Delivers an event, or says false while it must wait: for its view to appear (RPC, stream, destroy), or,
    /// for an instantiation, for this client to be in the scene the sender was in. When it has waited too long an
    /// instantiation happens anyway and the others are dropped.</summary>
    static bool TryDeliver(Held h, bool expired)
    {
        var ev = h.ev;
        switch ((string)ev["k"])
        {
            case "rpc":
            {
                var view = FindView((int)ev["view"]);
                // PUN drops an RPC for a view it cannot find at once, with a warning; this stub
                // keeps it in held until the view appears or HoldSeconds have passed.
                if (view == null)
                {
                    if (expired) Debug.LogWarning("RPC \"" + (string)ev["m"] + "\" dropped: view " + (int)ev["view"] + " did not appear within " + HoldSeconds + " s.");
                    return expired;
                }
                var args = Typed.Decode(ev["args"]) as object[] ?? new object[0];
                ExecuteRpc(view, (string)ev["m"], args, FindPlayer(h.from), h.ts);
                return true;
            }
            case "ser":
            {
                var view = FindView((int)ev["view"]);
                if (view == null) return expired;
                if (view.isMine || view.ObservedComponents == null) return true;
                var data = Typed.Decode(ev["data"]) as object[];
                RunObserved(view, new PhotonStream(false, data), new PhotonMessageInfo(FindPlayer(h.from), h.ts, view));
                return true;
            }
            case "destroy":
            {
                var ids = ev["ids"].AsArray().Select(x => (int)x).ToArray();
                var view = FindView(ids[0]);
                if (view == null) return expired;
                var go = view.instantiatedRoot != null ? view.instantiatedRoot : view.gameObject;
                DestroyLocal(go, go.GetComponentsInChildren<PhotonView>(true));
                return true;
            }
            case "inst":
            {
                // PUN instantiates into whatever scene is loaded; this stub waits until the active
                // scene has the sender's scene name, and only creates the object anyway once
                // HoldSeconds have passed.
                if (!expired && (string)ev["scene"] != SceneManager.GetActiveScene().name) return false;
                var ids = ev["ids"].AsArray().Select(x => (int)x).ToArray();
                if (ids.Any(id => FindView(id) != null)) return true;
                string prefabName = (string)ev["prefab"];
                var prefab = Resources.Load<GameObject>(prefabName);
                if (prefab == null) { Debug.LogError("Instantiate(" + prefabName + ") from actor " + h.from + ": Resources has no such prefab."); return true; }
                Spawn(prefab, prefabName, (Vector3)Typed.Decode(ev["pos"]), (Quaternion)Typed.Decode(ev["rot"]), (int)ev["group"],
                    Typed.Decode(ev["data"]) as object[], ids, (int)ev["owner"], FindPlayer(h.from), h.ts);
                return true;
            }
        }
        return true;
    }
}
