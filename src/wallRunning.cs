using UnityEngine;
using Mirror;

/// <summary>
/// Wall running for the local player: off the ground, moving forward beside a wall holds the body
/// to it without falling until the player leaves the wall or jumps off.
/// </summary>
public class wallRunning : NetworkBehaviour
{
    public LayerMask whatIsWall;
    public LayerMask whatIsGround;
    public float wallCheckDistance = 1.5f;
    public float minJumpHeight = 2f;
    public float wallRunForce = 30f;
    public float wallStickForce = 10f;
    public float wallJumpUpForce = 10f;
    public float wallJumpSideForce = 12f;
    public float exitWallTime = 0.2f;

    public bool wallRight;
    public bool wallLeft;
    public bool exitingWall;

    private float exitWallTimer;
    private RaycastHit rightWallHit;
    private RaycastHit leftWallHit;
    private movement pm;
    private Rigidbody rb;
    private mainMenu isPaused;

    void Start(){
        pm = GetComponent<movement>();
        rb = GetComponent<Rigidbody>();
        isPaused = FindObjectOfType<mainMenu>();
    }

    void Update(){
        if (!isLocalPlayer){
            return;
        }

        wallRight = Physics.Raycast(transform.position, transform.right, out rightWallHit, wallCheckDistance, whatIsWall);
        wallLeft = Physics.Raycast(transform.position, -transform.right, out leftWallHit, wallCheckDistance, whatIsWall);

        if (exitingWall){
            exitWallTimer -= Time.deltaTime;
            if (exitWallTimer <= 0){
                exitingWall = false;
            }
        }

        bool paused = isPaused != null && isPaused.isPaused;
        bool aboveGround = !Physics.Raycast(transform.position, Vector3.down, minJumpHeight, whatIsGround);
        bool canRun = (wallRight || wallLeft) && Input.GetAxisRaw("Vertical") > 0 && aboveGround && !paused;

        if (canRun && !pm.wallRunning && !exitingWall){
            StartWallRun();
        }

        else if (!canRun && pm.wallRunning){
            StopWallRun();
        }

        if (pm.wallRunning && Input.GetKeyDown(KeyCode.Space)){
            WallJump();
        }
    }

    void FixedUpdate(){
        if (!isLocalPlayer || !pm.wallRunning){
            return;
        }

        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);

        Vector3 wallNormal = WallNormal();
        Vector3 wallForward = Vector3.Cross(wallNormal, transform.up);
        // The cross product points one way along the wall; flip it to the side the player faces.
        if (Vector3.Dot(wallForward, transform.forward) < 0){
            wallForward = -wallForward;
        }

        // The push along the wall stops at movement's wall run speed, so it carries the player
        // without running away.
        if (Vector3.Dot(rb.linearVelocity, wallForward) < pm.wallRunSpeed){
            rb.AddForce(wallForward * wallRunForce, ForceMode.Force);
        }
        rb.AddForce(-wallNormal * wallStickForce, ForceMode.Force);
    }

    void StartWallRun(){
        pm.wallRunning = true;
        rb.useGravity = false;
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
    }

    void StopWallRun(){
        pm.wallRunning = false;
        rb.useGravity = true;

        // A short window in which no new run starts, while movement eases the camera back.
        exitingWall = true;
        exitWallTimer = exitWallTime;
    }

    void WallJump(){
        Vector3 wallNormal = WallNormal();
        StopWallRun();

        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        rb.AddForce(transform.up * wallJumpUpForce + wallNormal * wallJumpSideForce, ForceMode.Impulse);
    }

    Vector3 WallNormal(){
        return wallRight ? rightWallHit.normal : leftWallHit.normal;
    }
}
