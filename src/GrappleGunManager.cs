/*
 * Spawns a grapple gun through Photon for the owning player only, parents it to cameraTransform
 * and re-pins it to the camera every frame. Because PhotonNetwork.Instantiate spawns the object on
 * every client, each peer holds a copy. OnPhotonSerializeView carries the gun's world pose between
 * them. The owner writes the pose, and receivers read it in the same order and apply it where they
 * hold an instance.
 */
using Photon.Pun;
using UnityEngine;

public class GrappleGunManager : MonoBehaviourPunCallbacks, IPunObservable
{
    [Header("Grapple Gun Settings")]
    public GameObject grappleGunPrefab;
    public Transform cameraTransform;

    private GameObject grappleGunInstance;

    void Start()
    {
        if (photonView.IsMine)
        {
            InstantiateGrappleGun();
        }
    }

    void InstantiateGrappleGun()
    {
        // PhotonNetwork.Instantiate finds the prefab by its name, so grappleGunPrefab must be
        // loadable by Photon under that name.
        grappleGunInstance = PhotonNetwork.Instantiate(grappleGunPrefab.name, cameraTransform.position, cameraTransform.rotation);
        // Once parented, the local pose is zeroed so the gun sits exactly at the camera's origin
        // and facing; Update repeats this each frame.
        grappleGunInstance.transform.SetParent(cameraTransform);
        grappleGunInstance.transform.localPosition = Vector3.zero;
        grappleGunInstance.transform.localRotation = Quaternion.identity;
    }

    void Update()
    {
        if (photonView.IsMine && grappleGunInstance != null)
        {
            // Ensure the grapple gun follows the camera
            grappleGunInstance.transform.localPosition = Vector3.zero;
            grappleGunInstance.transform.localRotation = Quaternion.identity;
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The writer and the reader must keep the same order: position first, then rotation.
        if (stream.IsWriting)
        {
            stream.SendNext(grappleGunInstance.transform.position);
            stream.SendNext(grappleGunInstance.transform.rotation);
        }
        else
        {
            // Only the owner creates grappleGunInstance; peers read the pose and apply it where
            // they hold an instance.
            Vector3 position = (Vector3)stream.ReceiveNext();
            Quaternion rotation = (Quaternion)stream.ReceiveNext();
            if (grappleGunInstance != null)
            {
                grappleGunInstance.transform.position = position;
                grappleGunInstance.transform.rotation = rotation;
            }
        }
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient && newPlayer.IsLocal)
        {
            // Instantiate the Grapple Gun when the local player joins the room
            InstantiateGrappleGun();
        }
    }
}
