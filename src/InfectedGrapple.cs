/*
 * Lets a player whose ObjectStatus is tagged pull an untagged player, aiming with a sphere cast
 * from the camera on the Player layer and highlighting the player that can be grabbed. Pressing F
 * leads to TryToGrapple, then to CmdApplyGrappleForce, where the server checks the request again.
 * From there RpcApplyGrappleForce runs on all clients to push the body and draw the rope for half
 * a second, and a TargetRpc tells the grappled player's client to drop its own grapples. During
 * that window the owner's Update redraws the rope and relays its endpoints through
 * CmdSyncGrapplePoint and RpcSyncGrapplePoint. While isGrappling is false, stopping is broadcast
 * through CmdSyncStopGrapple. Input, highlighting and rope driving run only on the local player.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfectedGrapple : NetworkBehaviour
{
    public Tag Tag;
    /// <summary>
    /// This player's status; its tagged flag must be set, both here and on the server, before a
    /// pull can start.
    /// </summary>
    public ObjectStatus tagged;
    public bool grappleDisabledDelay =false;
    /// <summary>
    /// The rope end on the target, half a unit above its body, set by RpcApplyGrappleForce.
    /// </summary>
    Vector3 targetPosition;
    public GrappleGun directGrapple;

    /// <summary>
    /// Body of the last pulled player (child 0 of the target root), set by RpcApplyGrappleForce and
    /// followed by UpdateLineRenderer.
    /// </summary>
    Transform targetPlayer;
    public float grappleRange =200.0f;

    public Transform grappleGun;
    public Transform playerCamera;
    public Material highlightMaterial;
    public Material defaultmat;
    bool isMaterialUpdated;
    public float delay = 0.5f;
    /// <summary>
    /// Vector3.zero means no point yet, so UpdateLineRenderer draws nothing until an RPC sets this.
    /// </summary>
    Vector3 grapplePoint;
    public float predictionSphereCastRadius =1.0f;
    /// <summary>
    /// colorTarget and isMaterialUpdated together track the one renderer wearing highlightMaterial,
    /// so it can be put back to defaultmat.
    /// </summary>
    GameObject colorTarget;
    bool isGrappling = false;
    public LineRenderer lr;
    /// <summary>
    /// True from a grapple RPC until LineRendererDelay ends; it blocks new grapples and makes
    /// Update redraw the rope every frame.
    /// </summary>
    bool lineRendererDelay = false;
    public swingGrapple swingGrapple;
    Vector3 playerPosition;
    bool sphereCastHits;



    void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        if (!isGrappling)
        {
            // While no grapple runs, the stop is sent every frame so remote copies keep their rope
            // hidden.
            CmdSyncStopGrapple(); // Sync across server and clients
            lr.enabled = false;
        }
        if (lineRendererDelay)
        {
            UpdateLineRenderer();
            lr.positionCount = 2;
            Debug.Log("LineRendererDelay is active, skipping line renderer update.");
            Debug.Log($"Player Position: {playerPosition}, Grapple Point: {grapplePoint}");
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            TryToGrapple();
        }

        // Sphere Cast forward
        if (Physics.SphereCast(playerCamera.position, predictionSphereCastRadius, playerCamera.forward, out RaycastHit hit, grappleRange, LayerMask.GetMask("Player")))
        {
            // This cast matches the one in TryToGrapple, so the highlighted player is the one F
            // would grab.
            Transform hitTransform = hit.transform;
            ObjectStatus targetStatus = hitTransform.GetComponentInParent<ObjectStatus>();

            // Highlight only when this player is tagged and the hit player is not; searching the
            // parents lets the collider sit on a child of the status holder.
            if (targetStatus != null && !targetStatus.tagged && (tagged.tagged))
            {
                // The material is swapped only for a new target or after a reset, not every frame
                // for the same one.
                if (colorTarget != hitTransform.gameObject || !isMaterialUpdated)
                {
                    // Reset previous color if changing target
                    if (colorTarget != null && isMaterialUpdated)
                    {
                        SkinnedMeshRenderer prevSmr = colorTarget.GetComponent<SkinnedMeshRenderer>();
                        if (prevSmr != null)
                        {
                            prevSmr.material = defaultmat;
                        }
                    }

                    // Update the new target's material
                    SkinnedMeshRenderer smr = hitTransform.GetComponent<SkinnedMeshRenderer>();
                    if (smr != null)
                    {
                        smr.material = highlightMaterial;
                        isMaterialUpdated = true;
                        colorTarget = hitTransform.gameObject;
                    }
                }
            }
            else
            {
                // Reset color if the target is not valid
                if (colorTarget != null && isMaterialUpdated)
                {
                    SkinnedMeshRenderer smr = colorTarget.GetComponent<SkinnedMeshRenderer>();
                    if (smr != null)
                    {
                        smr.material = defaultmat;
                    }

                    isMaterialUpdated = false;
                    colorTarget = null;
                }
            }
        }
        else
        {
            // Reset color when player isn't being looked at
            if (colorTarget != null && isMaterialUpdated)
            {
                SkinnedMeshRenderer smr = colorTarget.GetComponent<SkinnedMeshRenderer>();
                if (smr != null)
                {
                    smr.material = defaultmat;
                }

                isMaterialUpdated = false;
                colorTarget = null;
            }
        }
        
    }
    

    void UpdateLineRenderer()
    {
        if (lr == null)
        {
            return; // Protect against null references
        }

        if (grapplePoint != Vector3.zero)
        {
            Debug.Log("Updating LineRenderer...");
            playerPosition = grappleGun.position;
            lr.enabled = true;
            // The end point is re-read each frame so the rope follows the pulled body; a body at
            // (0,1,5) gives an end at (0,1.5,5).
            grapplePoint = targetPlayer.position + Vector3.up * 0.5f;
            lr.positionCount = 2;
            lr.SetPosition(0, playerPosition); // Start at the gun
            lr.SetPosition(1, grapplePoint); // Point towards the grapple point

            // Sent every frame while lineRendererDelay holds, so remote copies draw the moving
            // rope.
            CmdSyncGrapplePoint(grapplePoint, playerPosition); // Sync across server and clients
        }
    }

    void TryToGrapple()
    {
        // Ensure the local player is tagged before proceeding
        if (!tagged.tagged || lineRendererDelay)
        {
            // One pull at a time: a new one waits until lineRendererDelay clears, delay seconds
            // after the last RPC.
            return;
        }

        Debug.Log("Attempting to grapple...");

        // Perform a sphere cast to detect a valid target within range
        if (Physics.SphereCast(
            playerCamera.position,
            predictionSphereCastRadius,
            playerCamera.forward,
            out RaycastHit hit,
            grappleRange,
            LayerMask.GetMask("Player")))
        {
            Transform hitTransform = hit.transform;
            ObjectStatus targetStatus = hitTransform.GetComponentInParent<ObjectStatus>();
            Rigidbody rb = hitTransform.GetComponent<Rigidbody>();

            if (targetStatus != null && !targetStatus.tagged)
            {
                // Calculate force direction towards the grappling player
                Vector3 forceDirection = (transform.position - hitTransform.position).normalized;

                // The direction points from the target to this player, so the target is dragged
                // toward the grappler; the server computes it again. The parent is sent because
                // the server and the RPC expect the root whose first child is the body.
                if (rb != null)
                {
                    // Call server command to apply force
                    CmdApplyGrappleForce(hitTransform.parent, forceDirection);
                }
                else
                {
                    // This moves only the local copy, at 10 units per second times the frame time:
                    // 0.16 units at 60 fps, one step per key press.
                    Debug.LogWarning($"No Rigidbody found on {hitTransform.name}. Falling back to manual position adjustment.");
                    // Manual position adjustment (smooth)
                    hitTransform.position = Vector3.MoveTowards(
                        hitTransform.position,
                        transform.position,
                        Time.deltaTime * 10.0f); // 10.0f is the speed multiplier
                }
            }
            else
            {
                Debug.Log("Target is infected.");
            }
        }
        else
        {
            Debug.Log("No valid player found within spherecast.");
        }
    }

    

    IEnumerator LineRendererDelay(Vector3 playerPosition)
    {
        if (!isLocalPlayer)
        {
            yield break;
        }

        float startTime = Time.time;

        // Checked once per frame until delay seconds (0.5 as set by the RPC) have passed.
        while (Time.time - startTime < delay)
        {
            yield return null;
        }

        // Clearing isGrappling lets Update hide the rope and broadcast the stop.
        lineRendererDelay = false;
        isGrappling = false;
        Debug.Log("LineRendererDelay() finished on " + gameObject.name);
    }

    IEnumerator GrappleDisableEnemyDelay()
    {
        if (!isLocalPlayer)
        {
            yield break;
        }

        // After three seconds the flag set in disableEnemyGrapple is cleared.
        yield return new WaitForSeconds(3.0f);
            grappleDisabledDelay = false;

    }

    // ------------------ NETWORKING METHODS ------------------

    // A [Command] that runs only on the server.
    [Command]
    void CmdApplyGrappleForce(Transform target, Vector3 forceDirection)
    {
        // This code runs on the server.
        // Check the grapple against the server's own state, then call an [ClientRpc] to replicate the force on all clients.

        if (target == null || target.childCount == 0)
        {
            return;
        }

        // The server checks everything again from its own state: the target needs a body child,
        // this player must be tagged and the target must not be.
        Transform targetBody = target.GetChild(0);
        ObjectStatus targetStatus = targetBody.GetComponentInParent<ObjectStatus>();
        if (tagged == null || !tagged.tagged || targetStatus == null || targetStatus.tagged)
        {
            return;
        }

        // The limit adds the cast radius because a sphere cast can touch colliders that far from
        // its centre line; with defaults that is 200 + 1 = 201 units.
        if (Vector3.Distance(playerCamera.position, targetBody.position) > grappleRange + predictionSphereCastRadius)
        {
            return;
        }

        // The direction sent by the client is replaced by one worked out from server positions.
        forceDirection = (transform.position - targetBody.position).normalized;

        RpcApplyGrappleForce(target, forceDirection);

        NetworkIdentity targetIdentity = target.GetComponent<NetworkIdentity>();
        if (targetIdentity != null && targetIdentity.connectionToClient != null)
        {
            // The grappled player's own InfectedGrapple gets a TargetRpc on that player's
            // connection, which cancels its grapples there.
            targetIdentity.GetComponentInChildren<InfectedGrapple>().runOnGrappledPlayer(targetIdentity.connectionToClient);
        }
        else
        {
            Debug.LogWarning("Could not get connectionToClient of grappled player.");
        }
    }

    // A [ClientRpc] that runs on all clients.
    [ClientRpc]
    void RpcApplyGrappleForce(Transform target, Vector3 forceDirection)
    {
        // Move the child's Rigidbody
        Rigidbody rb = target.GetChild(0).GetComponent<Rigidbody>();
        targetPlayer = target.GetChild(0);

        if (rb != null)
        {
            // A kinematic body ignores AddForce, so it is made dynamic first.
            rb.isKinematic = false;
            targetPosition = targetPlayer.position + Vector3.up * 0.5f;

            // Set up the line renderer
            Vector3 grapplePointPosition = grappleGun.position;
            grapplePoint = targetPosition;
            lr.enabled = true;
            lr.positionCount = 2;
            lr.SetPosition(0, grapplePointPosition);
            lr.SetPosition(1, grapplePoint);

            // Only the owner sends its rope endpoints; this RPC runs on every client.
            if (isLocalPlayer)
            {
                CmdSyncGrapplePoint(grapplePoint, grapplePointPosition); // Sync across server and clients
            }

            // Apply the force
            float forceMagnitude = Mathf.Clamp(Vector3.Distance(targetPosition, grapplePointPosition) * 2.5f, 0, 100);
            // The pull grows with rope length up to a cap: 20 units gives 50, and 40 or more gives
            // 100. Acceleration mode ignores the body's mass.
            rb.AddForce(forceDirection * forceMagnitude, ForceMode.Acceleration);

            // Delay & line renderer logic
            delay = 0.5f;
            // The window is reset to half a second before the coroutine starts timing it, and the
            // flag it later clears is raised here.
            StartCoroutine(LineRendererDelay(grapplePointPosition));
            lineRendererDelay = true;
        }
    }


    /// <summary>
    /// A server relay that sends the owner's rope endpoints to every client.
    /// </summary>
    [Command] void CmdSyncGrapplePoint(Vector3 grapplePoint, Vector3 playerPosition) { RpcSyncGrapplePoint(grapplePoint, playerPosition); }
    [ClientRpc] void RpcSyncGrapplePoint(Vector3 grapplePoint, Vector3 playerPosition)
    {
        // The owner has already drawn these endpoints itself, so only remote copies apply them.
        if (!isLocalPlayer)
        {
            this.grapplePoint = grapplePoint;
            this.playerPosition = playerPosition;
            isGrappling = true;
            lr.enabled = true;
            lr.positionCount = 2;
            lr.SetPosition(0, playerPosition);
            lr.SetPosition(1, grapplePoint);
        }
    }



    // A Target RPC that runs only on the client associated with the targetConnection
    [TargetRpc]
    void runOnGrappledPlayer(NetworkConnection targetConnection)
    {
        Debug.Log("Running on grappled player with connection: " + targetConnection);
        // Runs on the grappled player's client, on its own instance, so the local swing and direct
        // grapples stop there.
        disableEnemyGrapple();
        // This code runs only on the player's client who is receiving the rpc
    }



    void disableEnemyGrapple()
    {
        if (lr != null)
        {
            Debug.Log("Disabling enemy grapple...");
            lr.enabled = false;
        }

        if (swingGrapple != null)
        {
            Debug.Log("Disabling swingGrapple...");
            swingGrapple.isGrappling = false;
            swingGrapple.StopGrapple();
            // The rope's spring joint is found among this player's children and removed, ending
            // the swing pull.
            SpringJoint currentSpringJoint = GetComponentInChildren<SpringJoint>();

            Destroy(currentSpringJoint);

            if (currentSpringJoint == null)
            {
                Debug.Log("SpringJoint destroyed successfully.");
            }
            else
            {
                Debug.Log("Failed to destroy SpringJoint.");
            }
            // Swinging is marked as disabled for three seconds by GrappleDisableEnemyDelay.
            grappleDisabledDelay = true;
            StartCoroutine(GrappleDisableEnemyDelay());
        }


        if (directGrapple != null)
        {
            Debug.Log("Disabling directGrapple...");

            directGrapple.isGrappling = false;
            directGrapple.ReleaseGrapple();
        }

        // Remote copies of this player then hide its rope too.
        CmdSyncStopGrapple(); // Sync across server and clients
    }

    /// <summary>
    /// requiresAuthority = false lets any client call this, not only the object's owner.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdSyncStopGrapple()
    {
        RpcSyncStopGrapple();  // Sync across server and clients
    }

    [ClientRpc]
    void RpcSyncStopGrapple()
    {
        // The local copy handles its own rope state, so only remote copies are changed here.
        if (!isLocalPlayer)
        {
            lr.enabled = false;
            isGrappling = false;
        }
    }
}
