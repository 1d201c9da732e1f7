// Stand-in for Photon PUN (classic 1.x) networked objects: PhotonView (view id, owner, instantiation data, observed
// components, RPCs by name), Photon.MonoBehaviour, the PunRPC attribute, PhotonTargets, PhotonMessageInfo,
// PhotonStream and the GetPhotonView extension. The transport is PhotonNetwork's connection to the relay stand-in.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Photon
{
    /// <summary>A MonoBehaviour with a shortcut to the PhotonView on its GameObject.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public struct PhotonMessageInfo
{
    readonly int timeInt;
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
        sender = player;
        timeInt = timestamp;
        photonView = view;
    }

    /// <summary>The relay's clock (seconds) when the message passed it.</summary>
    public double timestamp => (uint)timeInt / 1000.0;

    public override string ToString() => "from " + (sender == null ? "nobody" : sender.ToString()) + " at " + timestamp.ToString("0.000") + " s";
}

/// <summary>The values one OnPhotonSerializeView call writes (on the owner) or reads (on the others).</summary>
public class PhotonStream
{
    readonly bool writing;
    readonly List<object> data;
    int readIndex;

    internal PhotonStream(bool write, object[] incoming)
    {
        writing = write;
        data = incoming == null ? new List<object>() : new List<object>(incoming);
    }

    public bool isWriting => writing;
    internal int Count => data.Count;

    public void SendNext(object obj)
    {
        if (!writing) { Debug.LogError("PhotonStream.SendNext: this stream is for reading."); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (writing) { Debug.LogError("PhotonStream.ReceiveNext: this stream is for writing."); return null; }
        if (readIndex >= data.Count) { Debug.LogError("PhotonStream.ReceiveNext: all " + readIndex + " values are read."); return null; }
        return data[readIndex++];
    }

    internal object[] ToArray() => data.ToArray();
}

public class PhotonView : Photon.MonoBehaviour
{
    internal int viewIdField;
    internal int instantiationId;
    internal object[] instantiationDataField;
    /// <summary>The object PhotonNetwork.Instantiate made (a remote Destroy removes this one).</summary>
    internal GameObject instantiatedRoot;
    internal bool complainedAboutObserved;

    /// <summary>Actor number of the owner; 0 for objects of the scene or of the room (InstantiateSceneObject).</summary>
    public int ownerId;
    internal int group;
    /// <summary>Components whose OnPhotonSerializeView(PhotonStream, PhotonMessageInfo) is called every
    /// 1/PhotonNetwork.sendRateOnSerialize seconds: writing on the controlling client, reading on the others.</summary>
    public List<Component> ObservedComponents = new List<Component>();

    /// <summary>Scene views get theirs from the scene (1..999, one id per view across all scenes); PhotonNetwork.Instantiate
    /// gives actorId*1000+n.</summary>
    public int viewID
    {
        get => viewIdField;
        set
        {
            if (viewIdField == value) return;
            if (viewIdField != 0) PhotonNetwork.UnregisterView(this);
            viewIdField = value;
            if (value != 0) PhotonNetwork.RegisterView(this);
        }
    }


    public object[] instantiationData
    {
        get => instantiationDataField;
        set => instantiationDataField = value;
    }

    /// <summary>The owner is in the room (objects of the scene or room have none).</summary>
    internal bool isOwnerActive => ownerId != 0 && PhotonNetwork.room != null && PhotonNetwork.FindPlayer(ownerId) != null;
    /// <summary>This client controls the object: it is the owner, or it is the master client and the owner is not in
    /// the room (scene/room objects, or the owner left).</summary>
    public bool isMine => (ownerId != 0 && ownerId == PhotonNetwork.player.ID) || (!isOwnerActive && PhotonNetwork.isMasterClient);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) =>
        PhotonNetwork.SendRpc(this, methodName, target, null, parameters);

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == null) { Debug.LogError("RPC \"" + methodName + "\": the target player is null."); return; }
        PhotonNetwork.SendRpc(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }

    void Awake()
    {
        if (viewIdField != 0) PhotonNetwork.RegisterView(this);
    }

    void OnDestroy()
    {
        PhotonNetwork.UnregisterView(this);
    }

    public override string ToString() =>
        "view " + viewIdField + " of " + (gameObject != null ? gameObject.name : "a destroyed object") + " (owner " + ownerId + ")";
}

public static class Extensions
{
    public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
}
