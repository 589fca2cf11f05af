using UnityEngine;
using Mirror;

/// <summary>
/// Swing grapple on the right mouse button: the local player hangs from the hit point on a
/// SpringJoint until release; isGrappling and grapplePoint reach the remote copies for their rope.
/// </summary>
public class swingGrapple : NetworkBehaviour
{
    public Transform gunTip;
    public Transform cam;
    public Transform player;
    public LayerMask grappleLayer;
    public float maxSwingDistance = 100f;
    public mainMenu isPaused;

    public float jointSpring = 4.5f;
    public float jointDamper = 7f;
    public float jointMassScale = 4.5f;

    [SyncVar] public bool isGrappling;
    [SyncVar] public Vector3 grapplePoint;

    private SpringJoint joint;

    void Start(){
        isPaused = FindObjectOfType<mainMenu>();

        if (player == null){
            player = transform;
        }
    }

    // Input is read in LateUpdate so that GrapplingRope's reset on the same click, which stops the
    // previous swing in its Update, always comes before the new swing starts.
    void LateUpdate(){
        if (!isLocalPlayer){
            return;
        }

        if (Input.GetMouseButtonDown(1) && (isPaused == null || !isPaused.isPaused)){
            StartGrapple();
        }

        // Letting go ends the swing even while paused, so no swing is left on after the menu.
        else if (Input.GetMouseButtonUp(1)){
            StopGrapple();
        }
    }

    void StartGrapple(){
        RaycastHit hit;
        if (!Physics.Raycast(cam.position, cam.forward, out hit, maxSwingDistance, grappleLayer)){
            return;
        }

        if (joint != null){
            Destroy(joint);
        }

        grapplePoint = hit.point;
        joint = player.gameObject.AddComponent<SpringJoint>();
        joint.autoConfigureConnectedAnchor = false;
        joint.connectedAnchor = grapplePoint;

        // The rope holds the player between 25% and 80% of the distance at firing, so it pulls in at once.
        float distance = Vector3.Distance(player.position, grapplePoint);
        joint.maxDistance = distance * 0.8f;
        joint.minDistance = distance * 0.25f;

        joint.spring = jointSpring;
        joint.damper = jointDamper;
        joint.massScale = jointMassScale;

        isGrappling = true;
        CmdSetGrapple(true, grapplePoint);
    }

    /// <summary>
    /// Safe to call with no joint, as InfectedGrapple may already have destroyed it.
    /// </summary>
    public void StopGrapple(){
        if (!isLocalPlayer){
            return;
        }

        if (joint != null){
            Destroy(joint);
        }
        joint = null;

        isGrappling = false;
        CmdSetGrapple(false, grapplePoint);
    }

    public bool IsGrappling(){
        return isGrappling;
    }

    // Only one rope at a time: the direct grapple firing, letting go or timing out ends a swing.
    public void fireDirect(){
        if (isGrappling){
            StopGrapple();
        }
    }

    public void releaseDirect(){
        if (isGrappling){
            StopGrapple();
        }
    }

    [Command]
    void CmdSetGrapple(bool grappling, Vector3 point){
        isGrappling = grappling;
        grapplePoint = point;
    }
}
