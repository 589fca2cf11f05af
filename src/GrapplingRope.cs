/*
 * Draws the grapple rope for both grapple kinds. On the local player the mouse button pressed
 * picks the mode: left picks Direct and right picks Swinging. Each LateUpdate a wavy rope of
 * quality + 1 points runs from the active gun's tip to a point that eases towards the grapple
 * point. The waves are scaled by a Spring value, a shape curve and waveHeight. Other players'
 * copies draw a straight two-point line only while their swing grapple is active. A positionCount
 * of zero marks a rope that has not started, so the next draw gives the spring its starting
 * velocity.
 */
using UnityEngine;
using Mirror;

public class GrapplingRope : NetworkBehaviour
{
    private Spring spring;
    public LineRenderer lineRenderer;
    
    public GrappleGun grappleGun;
    public swingGrapple swingGrappleGun;
    
    public enum GrappleMode { Direct, Swinging }
    public GrappleMode currentMode = GrappleMode.Direct;
    
    public int quality;
    private Vector3 currentGrapplePosition;
    
    public float damper;
    public float strength;
    public float velocity;
    public float waveCount;
    public float waveHeight;
    public AnimationCurve affectCurve;

    /// <summary>
    /// With no line assigned, the LineRenderer on the object tagged grappleGun is used.
    /// </summary>
    void Awake(){
        if (lineRenderer == null){
            lineRenderer = GameObject.FindWithTag("grappleGun").GetComponent<LineRenderer>();
        }

        spring = new Spring();
        spring.SetTarget(0);
        
        if (lineRenderer != null) {
            lineRenderer.enabled = false;
            lineRenderer.positionCount = 0;
        }
    }
    
    void LateUpdate(){
        // Other players' copies ignore the mode and follow only the swing grapple.
        if (!isLocalPlayer){
            if (swingGrappleGun != null && swingGrappleGun.isGrappling){
                DrawRemotePlayerRope();
            } else {
                DisableRope();
            }
            return;
        }
        
        if (currentMode == GrappleMode.Direct){
            DrawDirectRope();
        } else if (currentMode == GrappleMode.Swinging){
            DrawSwingingRope();
        }
    }

    private void DrawRemotePlayerRope(){

        if (lineRenderer == null){
            return;
        }
        
        if (!lineRenderer.enabled){
            lineRenderer.enabled = true;
        }
        
        if (lineRenderer.positionCount != 2){
            lineRenderer.positionCount = 2;
        }

        lineRenderer.SetPosition(0, swingGrappleGun.gunTip.position);
        lineRenderer.SetPosition(1, swingGrappleGun.grapplePoint);
    }
    
    private void DrawDirectRope(){
        if (!grappleGun.isGrappling){
            ResetRope();
            return;
        }
        
        // Zero points means the rope was reset since the last draw, so this is the first frame of
        // a new rope: the spring gets its kick and the point count is set.
        if (lineRenderer.positionCount == 0){
            spring.SetVelocity(velocity);
            lineRenderer.positionCount = quality + 1;
        }
        
        if (!lineRenderer.enabled){
            lineRenderer.enabled = true;
        }
        
        spring.SetDamper(damper);
        spring.SetStrength(strength);
        spring.Update(Time.deltaTime);
        
        Vector3 grapplePoint = grappleGun.grapplePoint;
        Vector3 gunTipPosition = grappleGun.grappleTip.position;
        
        Vector3 up = Quaternion.LookRotation((grapplePoint - gunTipPosition).normalized) * Vector3.up;
        // Moves 12 × deltaTime of the remaining distance each frame, about 0.19 at 0.016 s;
        // ResetRope puts this point back at the tip, so each new rope grows out from the gun.
        currentGrapplePosition = Vector3.Lerp(currentGrapplePosition, grapplePoint, Time.deltaTime * 12f);
        
        for (int i = 0; i < quality + 1; i++){
            // delta runs from 0 at the tip to 1 at the far end; with quality 20, point 10 sits at
            // 0.5.
            float delta = (float)i / quality;
            // The sine is zero at the tip, and with a whole waveCount also at the far end; a
            // waveCount of 3 gives three half-waves, whose height follows the spring value and the
            // curve.
            Vector3 offset = up * waveHeight * Mathf.Sin(delta * waveCount * Mathf.PI) * spring.Value * affectCurve.Evaluate(delta);
            
            lineRenderer.SetPosition(i, Vector3.Lerp(gunTipPosition, currentGrapplePosition, delta) + offset);
        }
    }
    
    /// <summary>
    /// Works the same way as DrawDirectRope but reads the swing grapple's tip and point, and also
    /// resets when that grapple is not set.
    /// </summary>
    private void DrawSwingingRope(){
        if (swingGrappleGun == null || !swingGrappleGun.isGrappling){
            ResetRope();
            return;
        }
        
        if (lineRenderer.positionCount == 0){
            spring.SetVelocity(velocity);
            lineRenderer.positionCount = quality + 1;
        }
        
        if (!lineRenderer.enabled){
            lineRenderer.enabled = true;
        }
        
        spring.SetDamper(damper);
        spring.SetStrength(strength);
        spring.Update(Time.deltaTime);
        
        Vector3 grapplePoint = swingGrappleGun.grapplePoint;
        Vector3 gunTipPosition = swingGrappleGun.gunTip.position;
        
        Vector3 up = Quaternion.LookRotation((grapplePoint - gunTipPosition).normalized) * Vector3.up;
        currentGrapplePosition = Vector3.Lerp(currentGrapplePosition, grapplePoint, Time.deltaTime * 12f);
        
        for (int i = 0; i < quality + 1; i++){
            float delta = (float)i / quality;
            Vector3 offset = up * waveHeight * Mathf.Sin(delta * waveCount * Mathf.PI) * spring.Value * affectCurve.Evaluate(delta);
            
            lineRenderer.SetPosition(i, Vector3.Lerp(gunTipPosition, currentGrapplePosition, delta) + offset);
        }
    }
    
    /// <summary>
    /// Besides hiding the line, puts the rope's moving end back at the current mode's tip.
    /// </summary>
    private void ResetRope(){
        DisableRope();
        
        if (currentMode == GrappleMode.Direct){
            currentGrapplePosition = grappleGun.grappleTip.position;
        }

        else if (currentMode == GrappleMode.Swinging){
            currentGrapplePosition = swingGrappleGun.gunTip.position;
        }
    }
    
    private void DisableRope(){
        if (lineRenderer != null){
            lineRenderer.enabled = false;
            lineRenderer.positionCount = 0;
        }
    }
    
    /// <summary>
    /// Leaving Swinging stops the swing grapple before the rope is reset for the new mode.
    /// </summary>
    public void SwitchMode(GrappleMode newMode){
        if (currentMode != newMode){
            if (currentMode == GrappleMode.Swinging && swingGrappleGun != null){
                swingGrappleGun.StopGrapple();
            }
            
            currentMode = newMode;
            ResetRope();
        }
    }
    
    void Update(){
        if (!isLocalPlayer){
            return;
        }
        if (Input.GetMouseButtonDown(0)){
            // The reset runs before the mode changes, so it acts on the mode that was active until
            // this click.
            ResetGrapplePoint();
            currentMode = GrappleMode.Direct;
        }

        else if (Input.GetMouseButtonDown(1)){
            ResetGrapplePoint();
            currentMode = GrappleMode.Swinging;
        }
    }

    private void ResetGrapplePoint(){
        if (currentMode == GrappleMode.Direct){
            ResetRope();
        }

        else if (currentMode == GrappleMode.Swinging && swingGrappleGun != null){
            currentGrapplePosition = swingGrappleGun.gunTip.position;
            // Pressing either button while in Swinging stops the active swing grapple.
            swingGrappleGun.StopGrapple();
        }
        
        // Also clears the points in the Swinging branch, so the next draw starts the spring
        // afresh.
        DisableRope();
    }
}
