/// <summary>
/// Defines optional callback methods related to PhotonViews and observing.
/// </summary>
/// <remarks>
/// These methods are CRITICAL to your online communication and the plugin will call them often.<br/>
/// Ideally, you encapsulate your methods in classes that implements the IPunObservable interface.<br/>
/// Those classes can be any MonoBehaviour. To be observed, they need to be added to the PhotonViews list of observed components.<br/>
/// Photon will detect the right PhotonView of those classes and call it's OnPhotonSerializeView method.<br/>
/// </remarks>
public interface IPunObservable
{
    /// <summary>
    /// Called by PUN several times per second, so that your script can write and read synchronization data for the PhotonView.
    /// </summary>
    /// <remarks>
    /// This method will be called in scripts that are assigned as Observed component of a PhotonView.<br/>
    /// PhotonNetwork.SerializationRate affects how often this method is called.<br/>
    /// PhotonNetwork.sendInterval affects how often packages are sent by this client.<br/>
    ///
    /// Implementing this method, you can customize which data a PhotonView regularly synchronizes.<br/>
    /// Your code defines what is being sent (content) and how your data is used by receiving clients.
    ///
    /// Unlike other callbacks, <i>OnPhotonSerializeView only gets called when it is assigned to a PhotonView</i> as PhotonView.observed script.
    ///
    /// To make use of this method, the PhotonStream is essential. It will be in "writing" mode" on the client that controls a
    /// PhotonView (PhotonStream.isWriting == true) and in "reading mode" on the remote clients that just receive that the controlling
    /// client sends.
    ///
    /// If you skip writing any value into the stream, PUN will skip the update. Used carefully, this can conserve bandwidth
    /// and messages (which have a limit per room/second).
    ///
    /// Note that OnPhotonSerializeView is not called on remote clients when the sender does not send any update. This can't
    /// be used as "x-times per second Update()".
    /// </remarks>
    /// <example>
    /// void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    /// {
    ///     Vector3 pos = transform.localPosition;
    ///     Quaternion rot = transform.localRotation;
    ///     if (stream.isWriting)
    ///     {
    ///         // We own this player: send the others our data
    ///         stream.SendNext(pos);
    ///         stream.SendNext(rot);
    ///     }
    ///     else
    ///     {
    ///         // Network player, receive data
    ///         this.correctPlayerPos = (Vector3)stream.ReceiveNext();
    ///         this.correctPlayerRot = (Quaternion)stream.ReceiveNext();
    ///     }
    /// }
    /// </example>
    /// <param name="stream">Stream that will be used to exchange data with the other clients.</param>
    /// <param name="info">This contains PhotonMessageInfo which means everything assigned to the PhotonView will be available. The sender, the timestamp, the target PhotonView, etc...</param>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
