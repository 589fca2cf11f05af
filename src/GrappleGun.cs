/*
 * Runs the direct grapple. For the local player, each frame a ray and a wider sphere cast from the
 * camera pick a prediction point and move a marker to it. Left click, when no cooldown is running
 * and the game is not paused, fires at that point. Firing pushes the player towards it, sets the
 * grappling flags and starts both a line timer and a cooldown coroutine. Releasing the button or
 * running out of line time clears the flags, and swingGrapple is told of each fire and release.
 * The line between tip and point is drawn from the grappling flag on every instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class GrappleGun : NetworkBehaviour
{
    public Transform player;
    public LineRenderer lineRenderer; //renders grapple rope
    public LayerMask grappleLayer;
    private Vector3 startPosition;
    public Vector3 grapplePoint; //holds the hit location later
    public float maxDistance = 1000f; //defines the maxDistance for the raycast
    public bool isGrappling;
    public mainMenu isPaused;
    public Transform grappleTip;

    [HideInInspector]
    public bool grappling;

    public float flingForce = 100f;

    private float delayTime = 0.35f;
    private float grappleLineTimer;

    public AudioSource grappleSound;

    public float grappleLineDuration = 0.5f; // Duration for the grapple line to be visible
    [SerializeField]private float remainingTime;

    public Camera playerCamera;
    public RaycastHit predictionHit;

    public float predictionSphereCastRadius;

    public Transform playerCameraTransform;
    public Transform predictionPoint;
    public swingGrapple swingGrapple;

    private Vector3 realHitPoint;

    public InfectedGrapple infectedGrapple;

    // The delay boolean makes it so when the player first stops grappling, there is a specific delay before they can use tbe grapple again.

    private bool delay;

    void Start(){
        // The pause flag is read from whichever mainMenu is found in the scene, replacing any
        // value set in the Inspector.
        isPaused = FindObjectOfType<mainMenu>();

        lineRenderer.enabled = false;

        // Two points: the grapple tip and the grapple point.
        lineRenderer.positionCount = 2;
        lineRenderer.startWidth = 0.05f;
        lineRenderer.endWidth = 0.05f;
        lineRenderer.receiveShadows = false;
        lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lineRenderer.allowOcclusionWhenDynamic = false;
    }

     void StartDelay(){
        if (!isLocalPlayer){
            return;
        }
        delayTime = 0.35f;
        StartCoroutine(GrappleDelay());
    }

 
    /// <summary>
    /// Keeps delay set for delayTime seconds of scaled game time and counts remainingTime down for
    /// viewing in the Inspector; FireGrapple starts it, so another shot is blocked for 0.35 s after
    /// each fire.
    /// </summary>
    IEnumerator GrappleDelay(){
        if (!isLocalPlayer){
            yield break;
        }
        delay = true;

        float startTime = Time.time;
        while (Time.time - startTime < delayTime){
            remainingTime = delayTime - (Time.time - startTime);
            yield return null;
        }

        delay = false;
    }

    void Update(){
        
        if (isLocalPlayer){
            CheckForSwingPoints();
            if (isPaused.isPaused == false){ 
                // A press while delay is set is ignored, and then the else branch does not run
                // either.
                if (Input.GetMouseButtonDown(0) && !delay){
                    FireGrapple();
                }

                else if (Input.GetMouseButtonUp(0)){
                    ReleaseGrapple();
                    swingGrapple.releaseDirect();
                }

                // A shot lasts at most grappleLineDuration; with 0.5 s the grapple releases itself
                // half a second after firing even while the button is held.
                if (isGrappling){
                    grappleLineTimer -= Time.deltaTime;
                    if (grappleLineTimer <= 0){
                        ReleaseGrapple();
                        swingGrapple.releaseDirect();
                    }
                }
            }
        }
        // Runs outside the local-player check, so every copy draws its own line from its grappling
        // flag.
        UpdateLineRenderer ();
    }

    private void UpdateLineRenderer (){

        if (grappling && lineRenderer != null){ 
            if (!lineRenderer.enabled){
                lineRenderer.enabled = true;
                lineRenderer.positionCount = 2;

                // The sound starts only on the frame the line turns on, and only if it is not
                // already playing.
                if(grappleSound != null && !grappleSound.isPlaying){
                    grappleSound.Play();
                }
            }
            lineRenderer.SetPosition (0, grappleTip.position);
            lineRenderer.SetPosition (1, grapplePoint);

        }

        else if (lineRenderer != null){
            lineRenderer.enabled = false;
        }
    }

    public void FireGrapple (){
        if (!isLocalPlayer){
            return;
        }

        if (infectedGrapple.grappleDisabledDelay){
            return;
        }


        if (isPaused.isPaused == false){ //checks if you are paused

            // A cast that hits nothing leaves point at Vector3.zero, so zero stands for no target;
            // a real hit exactly at the world origin is also refused.
            if (predictionHit.point == Vector3.zero){
                return;
            }

            grapplePoint = predictionHit.point;
            isGrappling = true;

            // With the point at (0,10,0) and the player at (0,0,0) the direction is (0,1,0), so
            // the default flingForce gives a single upward impulse of 100.
            Vector3 flingDirection = (grapplePoint - player.position).normalized;
            player.GetComponent<Rigidbody>().AddForce(flingDirection * flingForce, ForceMode.Impulse);

            grappling = true;
            grappleLineTimer = grappleLineDuration;

            swingGrapple.fireDirect();
            StartDelay();
        }
    }

    public void ReleaseGrapple (){
        if (!isLocalPlayer){
            return;
        }

        // While paused a release is ignored and both flags stay set.
        if (isPaused.isPaused == false){
            isGrappling = false;
            grappling = false;
        }
    }

    private void CheckForSwingPoints(){
         if (!isLocalPlayer){
            return;
        }
        // While grappling the marker and predictionHit stay where they were when the shot was
        // fired.
        if (isGrappling){
            return;
        }

        RaycastHit sphereCastHit;
        // The mask is built from the layer names "Player" and "grappleLayer", not from the
        // grappleLayer field.
        int swingPointMask = LayerMask.GetMask("Player", "grappleLayer");
        Physics.SphereCast(playerCameraTransform.position, predictionSphereCastRadius, playerCameraTransform.forward, out sphereCastHit, maxDistance, swingPointMask);

        RaycastHit raycastHit;
        // The thin ray is cast as well as the sphere cast so that an exact hit is used when there
        // is one, with the wider cast as a fallback.
        Physics.Raycast(playerCameraTransform.position, playerCameraTransform.forward, out raycastHit, maxDistance, swingPointMask);

        Vector3 realHitPoint;

        // The same zero test as in FireGrapple decides whether each cast hit.
        if (raycastHit.point != Vector3.zero){
            realHitPoint = raycastHit.point;
        }

        else if (sphereCastHit.point != Vector3.zero){
            realHitPoint = sphereCastHit.point;
        }

        else{
            realHitPoint = Vector3.zero;
        }

        if (realHitPoint != Vector3.zero){
            predictionPoint.gameObject.SetActive(true);
            predictionPoint.position = realHitPoint;
        }

        else{
            predictionPoint.gameObject.SetActive(false);
            predictionPoint.position = realHitPoint;
        }

        // The choice follows the same preference, ray first and sphere cast second, so FireGrapple
        // aims where the marker shows.
        predictionHit = raycastHit.point == Vector3.zero ? sphereCastHit : raycastHit;
    }
}
