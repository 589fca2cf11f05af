/*
 * Runs a networked first-person player for Mirror: camera look and field of view, walking,
 * sprinting, crouching, sliding, ramp sliding, jumping, and the sounds, particles and arm poses
 * that go with them. Update runs on every instance, but only the local player's instance goes on
 * into HandleMovement, which reads input and sets shared flags and moveSpeed. FixedUpdate then
 * uses those flags and moveSpeed to move the rigidbody. The collision callbacks keep a count of
 * ground contacts that drives isGrounded, and the slide, sprint, jump and walking-sound checks all
 * depend on it. While grappling, arm bone rotations go from the owner through a server Command and
 * a ClientRpc to all clients.
 */
using UnityEngine;
using Mirror;

public class movement : NetworkBehaviour
{
    public Rigidbody rb;
    private bool isGrounded;
    /// <summary>
    /// Base speed in units per second for FixedUpdate's MovePosition. It is 10 normally, 25 while
    /// sprinting, and wallRunSpeed while wall running.
    /// </summary>
    private float moveSpeed = 10f;
    /// <summary>
    /// Cap on velocity magnitude; HandleMovement rescales velocity down to this length when it is
    /// exceeded.
    /// </summary>
    private float maxSpeed = 100f;
    public Animator animator;
    public bool wallRunning;
    private bool Sliding;
    public SkinnedMeshRenderer SkinnedMeshRenderer;
    private Quaternion targetRotation;
    public float smoothSpeed = 5f;
    public float tiltAngle = 15f;
    private MovementState state;
    public float wallRunSpeed;
    /// <summary>
    /// Yaw and pitch in degrees, built up from mouse input; pitch is clamped to -90..90 each frame.
    /// </summary>
    private float rotationX = 0f;
    private float rotationY = 0f;
    /// <summary>
    /// Number of ground-tagged colliders in contact right now. The player stays grounded until it
    /// drops back to zero, so stepping from one platform onto a touching one never clears
    /// isGrounded.
    /// </summary>
    private int groundedObjects = 0;
    /// <summary>
    /// Sampled from rigidbody velocity in HandleMovement only while unpaused. Collision callbacks
    /// read the last sample, so landing effects use the speed from before the impact.
    /// </summary>
    private float currentMovementSpeed;
    public UnityEngine.UI.Slider sensitivitySlider;
    private float slideMultiplier;
    private bool Crouching;
    private bool isJumping;
    private bool rampSliding;
    private bool Sprinting;
    /// <summary>
    /// Seconds until another ground slide is allowed. It counts down each frame, stops at 0, and is
    /// set to 0.5 when a slide starts.
    /// </summary>
    private float slideCooldown;

    [SerializeField] public wallRunning wr;
    [SerializeField] public Camera playerCamera;
    [SerializeField] public GrappleGun isGrappling;
    public swingGrapple swingGrapple;
    [SerializeField] public mainMenu isPaused;
    public ParticleSystem landingParticles;
    public ParticleSystem bouncyParticles;
    public ParticleSystem fastParticles;
    public AudioSource walkingSound;
    public AudioSource jumpingSound;
    public AudioSource slidingSound;
    public AudioSource fallingSound;
    public AudioSource landingSound;
    public AudioSource bonesCrunchingSound;
    public AudioSource music;
    private Vector3 movementVector;
    public MeshRenderer EyeLeft;
    public MeshRenderer EyeRight;
    public Transform rightArm;
    public Transform rightForeArm;
    public Transform rightHand;
    public Transform leftArm;
    public Transform leftForeArm;
    public Transform leftHand;

    [SyncVar]
    private Quaternion networkedArmRotation;
    private bool isInGrapple = false;
    private Quaternion initialArmRotation;

    private enum MovementState
    {
        wallRunning
    }

    /// <summary>
    /// Sets up network transform syncing, rigidbody damping and world gravity. For the local player
    /// it also starts the music and moves weapon models onto the Weapon layer.
    /// </summary>
    void Start()
    {
        // GetComponent returns null if the object lacks a NetworkTransformReliable, and the next
        // line then throws.
        NetworkTransformReliable networkTransformReliable = GetComponent<NetworkTransformReliable>();
        networkTransformReliable.syncPosition = true; // Sync position
        networkTransformReliable.syncRotation = true; // Sync rotation
        networkTransformReliable.syncScale = false;   // Disable scale syncing
        wr = FindObjectOfType<wallRunning>();
        rb = GetComponent<Rigidbody>();
        // Frozen rotation keeps collisions from tipping the body; yaw is set directly from the
        // mouse in HandleMovement.
        rb.freezeRotation = true;
        rb.linearDamping = 1f;
        rb.angularDamping = 1f;
        // Physics.gravity is global, so every player instance's Start sets the same value for the
        // whole scene.
        Physics.gravity = new Vector3(0, -30, 0);
        Debug.Log("start of start");

        if (isPaused == null && isLocalPlayer)
        {
            isPaused = UnityEngine.Object.FindFirstObjectByType<mainMenu>(); // Find the active instance dynamically

        }
        if (isLocalPlayer)
        {
            music.Play();
        }

        if (isLocalPlayer)
        {
            // Only direct children of the holder and their children are checked; deeper
            // descendants keep their layer.
            Transform weaponHolder = transform.Find("Camera/weaponHolder");
            
            foreach (Transform child in weaponHolder.transform)  
            {
                if (child.gameObject.layer == LayerMask.NameToLayer("Default")) 
                {
                    child.gameObject.layer = LayerMask.NameToLayer("Weapon");
                }

                foreach (Transform subChild in child) 
                {
                    if (subChild.gameObject.layer == LayerMask.NameToLayer("Default")) {
                        subChild.gameObject.layer = LayerMask.NameToLayer("Weapon");
                    }
                }
            }
        }

        Debug.Log("end of start");
        
    }


    /// <summary>
    /// Counts ground contacts, plays landing effects based on the last sampled speed, and starts
    /// ramp slides and bounces. At speed 30 only the light block runs. At speed 50 both blocks run,
    /// so the landing and bone sounds both play.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ground") || collision.gameObject.CompareTag("Platform") || collision.gameObject.CompareTag("Ramp") || collision.gameObject.CompareTag("bouncySquare"))
        {
            groundedObjects++;
            if (groundedObjects > 0)
            {
                isGrounded = true;
                isJumping = false;
                // Sends the cleared jump state to the server, which relays it to the other
                // clients.
                CmdSyncJump(false);
            }

            // Landing effects for light impact
            if (currentMovementSpeed > 15f)
            {
                if (isLocalPlayer) {
                    landingSound.Play();
                    landingParticles.Play();
                }
                
                // The particle position is moved on every instance, but Play happens only on the
                // local player.
                landingParticles.transform.position = rb.transform.position + Vector3.down * 1f;
            }

            // Landing effects for hard impact
            if (currentMovementSpeed >= 40f)
            {
                if (isLocalPlayer) {
                    bonesCrunchingSound.Play();
                    landingParticles.Play();
                }
                landingParticles.transform.position = rb.transform.position + Vector3.down * 1f;
            }
        }

        // Slide logic for ramps
        if (collision.gameObject.CompareTag("Ramp") && Input.GetKey(KeyCode.LeftShift))
        {
            rb.linearDamping = 0f;
            rb.angularDamping = 0f;
            rampSliding = true;
        }

        // Bounce effect for bouncy squares
        if (collision.gameObject.CompareTag("bouncySquare"))
        {
            bouncyParticles.transform.position = rb.transform.position + Vector3.down * 1f;
            if (isLocalPlayer) {
                bouncyParticles.Play();
            }
            // VelocityChange ignores mass: hitting the pad at speed 20 instantly adds 30 units per
            // second of upward velocity.
            rb.AddForce(Vector3.up * currentMovementSpeed * 1.5f, ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// Mirrors OnCollisionEnter's tag list so the contact count stays balanced, and puts back the
    /// damping of 1 used elsewhere.
    /// </summary>
    void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ground") || collision.gameObject.CompareTag("Platform") || collision.gameObject.CompareTag("Ramp") || collision.gameObject.CompareTag("bouncySquare"))
        {
            groundedObjects--;
            if (groundedObjects == 0)
            {
                isGrounded = false;
            }
        }

        // Stop sliding when off the ramp
        if (collision.gameObject.CompareTag("Ramp"))
        {
            rampSliding = false;
            rb.linearDamping = 1f;
            rb.angularDamping = 1f;
        }
    }

    public float GetSlideCooldown()
    {
        return slideCooldown;
    }

    /// <summary>
    /// Does one lerp step per call, so it must be called every frame to reach the target. With
    /// fovSpeed 5 at 60 frames per second, each call closes about 8% of the remaining gap.
    /// </summary>
    private void changeFov(float fov)
    {
        if (!isLocalPlayer)
        {
            return;
        }
        targetFOV = fov; // Define the target FOV for normal gameplay
        playerCamera.fieldOfView = Mathf.Lerp(playerCamera.fieldOfView, targetFOV, Time.deltaTime * fovSpeed);
    }



    /// <summary>
    /// On the local player, hides its own eyes and body while unpaused and shows them while paused.
    /// Then only the local player goes on to HandleMovement.
    /// </summary>
    void Update()
    {
        // The camera follows the body's position every frame; its rotation is set separately in
        // HandleMovement.
        playerCamera.transform.position = transform.position;
        if (EyeLeft != null && EyeRight != null) {
            if (EyeLeft.enabled || EyeRight.enabled) {
                if (isLocalPlayer && !isPaused.isPaused) {
                    EyeLeft.enabled = false;
                    EyeRight.enabled = false;
                    SkinnedMeshRenderer.enabled = false;
                }
            }
        }
        if (!isLocalPlayer)
        {
            Destroy(isPaused);
        } else if (EyeLeft != null && EyeRight != null && isPaused.isPaused && isLocalPlayer) {
            EyeLeft.enabled = true;
            EyeRight.enabled = true;
            SkinnedMeshRenderer.enabled = true;
        }
        
        if (!isLocalPlayer) return;
        
        HandleMovement();
    }
    /// <summary>
    /// First fills in any missing references through scene lookups, then sets grapple damping,
    /// camera roll, arm pose and animator state. Input-driven movement runs only while unpaused.
    /// The tag lookups throw if the tagged object is absent, because GetComponent is called on
    /// null.
    /// </summary>
    void HandleMovement()
    {
        if (playerCamera == null && isLocalPlayer) // assign local player to only local clients
        {
            playerCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
            Debug.LogWarning("ONHHN NOOO!");
        }
        if (isGrappling == null)
        {
            isGrappling = UnityEngine.Object.FindObjectOfType<GrappleGun>(); // Find the active instance dynamically
        }
        if (this.swingGrapple == null)
        {
            this.swingGrapple = UnityEngine.Object.FindObjectOfType<swingGrapple>(); // Find the active instance dynamically
        }
        if (isPaused == null)
        {
            isPaused = UnityEngine.Object.FindObjectOfType<mainMenu>(); // Find the active instance dynamically
        }
        if (sensitivitySlider == null)
        {
            // Ensure we're searching for the correct client-specific instance
            if (isServer || isLocalPlayer)
            {
                sensitivitySlider = GameObject.FindWithTag("sensitivitySlider").GetComponent<UnityEngine.UI.Slider>();
            }
            else
            {
                Debug.LogWarning("Trying to find the sensitivity slider on a non-local player.");
            }
        }
        if (landingParticles == null)
        {
            landingParticles = GameObject.FindWithTag("landingParticles").GetComponent<ParticleSystem>();
        }
        if (bouncyParticles == null)
        {
            bouncyParticles = GameObject.FindWithTag("bouncyParticles").GetComponent<ParticleSystem>();
        }
        // check if the player is grappling
        if (isGrappling.isGrappling || swingGrapple.IsGrappling())
        {
            // Low damping while on either grapple lets a swing keep its momentum.
            rb.linearDamping = 0.1f;
            rb.angularDamping = 0.1f;
        }
        else
        {
            rb.linearDamping = 1f;
            rb.angularDamping = 1f;
        }
        
        // Camera rotation and FOV while wall running
        if (!wallRunning && !wr.exitingWall)
        {
            if (!isLocalPlayer) return;
            playerCamera.transform.rotation = Quaternion.Euler(rotationY, rotationX, 0);
            if (playerCamera.fieldOfView != 60f) {
                changeFov(60f);
            }
        } else {
            if (!isLocalPlayer) return;

            if (wr.wallRight == true)
            {
                changeFov(65f);
                // Positive roll for a wall on the right and negative roll for the left tilts the
                // camera. Slerp with smoothSpeed 5 eases the tilt over several frames.
                targetRotation = Quaternion.Euler(rotationY, rotationX, tiltAngle);
                playerCamera.transform.rotation = Quaternion.Slerp(playerCamera.transform.rotation, targetRotation, Time.deltaTime * smoothSpeed);
            }
            else if (wr.wallLeft == true)
            {
                changeFov(65f);
                targetRotation = Quaternion.Euler(rotationY, rotationX, -tiltAngle);
                playerCamera.transform.rotation = Quaternion.Slerp(playerCamera.transform.rotation, targetRotation, Time.deltaTime * smoothSpeed);
            }
            // Wall running keeps the sliding sound going as well.
            if (!slidingSound.isPlaying) slidingSound.Play();
        }
        
        // Arm rotation while grappling
        if (this.swingGrapple.IsGrappling())
        {
            float armRotationSpeed = 5.0f; // Speed of arm rotation towards the hook

            // The target aims from the camera toward the hook. Euler(90,0,0) is multiplied on the
            // right, so the 90° pitch is applied in the look rotation's own frame.
            Quaternion targetRotationArm = Quaternion.LookRotation(this.swingGrapple.grapplePoint - playerCamera.transform.position);

            // Adjust the rotation to make the arm point towards the direction
            Quaternion toeForwardOffset = Quaternion.Euler(90f, 0f, 0f);
            targetRotationArm *= toeForwardOffset;

            // Apply the rotation
            rightArm.rotation = Quaternion.Slerp(rightArm.rotation, targetRotationArm, Time.deltaTime * armRotationSpeed);
            // All three bones ease toward the same world rotation, so the arm straightens into one
            // line toward the hook.
            rightForeArm.rotation = Quaternion.Slerp(rightForeArm.rotation, targetRotationArm, Time.deltaTime * armRotationSpeed);
            rightHand.rotation = Quaternion.Slerp(rightHand.rotation, targetRotationArm, Time.deltaTime * armRotationSpeed);


            // Sends the eased rotations every frame while hooked so other clients see the same
            // pose.
            CmdUpdateArmRotation(rightArm.rotation, rightForeArm.rotation, rightHand.rotation);
        } else if (isGrappling.isGrappling) {
            float armRotationSpeed = 5.0f; // Speed of arm rotation towards the hook

            Quaternion targetRotationArm = Quaternion.LookRotation(isGrappling.grapplePoint - playerCamera.transform.position);

            // Adjust the rotation to make the arm point towards the direction
            Quaternion toeForwardOffset = Quaternion.Euler(90f, 0f, 0f);
            targetRotationArm *= toeForwardOffset;

            // Apply the rotation
            rightArm.rotation = Quaternion.Slerp(rightArm.rotation, targetRotationArm, Time.deltaTime * armRotationSpeed);
            rightForeArm.rotation = Quaternion.Slerp(rightForeArm.rotation, targetRotationArm, Time.deltaTime * armRotationSpeed);
            rightHand.rotation = Quaternion.Slerp(rightHand.rotation, targetRotationArm, Time.deltaTime * armRotationSpeed);


            CmdUpdateArmRotation(rightArm.rotation, rightForeArm.rotation, rightHand.rotation);
        }

        // The animator is turned off while hooked so it does not overwrite the bone rotations set
        // above.
        if (this.swingGrapple.IsGrappling() || isGrappling.isGrappling)
        {
            animator.enabled = false;
        }

        // When neither grapple is active, this sends the re-enable command every frame.
        if (!this.swingGrapple.IsGrappling() && !isGrappling.isGrappling) {
            animator.enabled = true;
            stopGrappleArmSync();
        }    
            
            
            
        // Leaving a wall eases the camera roll back to zero and the field of view back to 60.
        if (wr.exitingWall)
        {
            if (!isLocalPlayer) return;
            changeFov(60f);
            targetRotation = Quaternion.Euler(rotationY, rotationX, 0f);
            playerCamera.transform.rotation = Quaternion.Slerp(playerCamera.transform.rotation, targetRotation, Time.deltaTime * smoothSpeed);
        }
        // Pausing stops all input, sound, slide and sprint handling below, and also keeps
        // currentMovementSpeed from updating.
        if (!isPaused.isPaused)
        {
            if (currentMovementSpeed > 40) {
                // The speed compared here is still last frame's, because currentMovementSpeed is
                // only refreshed further down.
                fastParticles.Play();
            }
            if (wallRunning)
            {
                state = MovementState.wallRunning;
                moveSpeed = wallRunSpeed;
            }
            else if (!Sprinting)
            {
                moveSpeed = 10;
            }
            
            // Player Slide
            slideCooldown = Mathf.Max(slideCooldown - Time.deltaTime, 0);
            currentMovementSpeed = rb.linearVelocity.magnitude;
            // A slide adds the current speed again as forward velocity, so 12 becomes about 24.
            // Below 0.1 a fixed 40 is used so a slide from standstill still launches.
            slideMultiplier = currentMovementSpeed > 0.1f ? currentMovementSpeed : 40f;
            // walking sound
            if ((Input.GetAxisRaw("Horizontal") != 0 || Input.GetAxisRaw("Vertical") != 0) && isGrounded && !Sliding && !rampSliding)
            {
                if (!walkingSound.isPlaying)
                {
                    walkingSound.Play();
                    animator.SetBool("walking", true);
                }
            }
            else
            {
                if (walkingSound.isPlaying)
                {
                    walkingSound.Stop();
                    animator.SetBool("walking", false);
                }
            }
            // falling sound
            if (currentMovementSpeed > 20f && !Sliding && !rampSliding && !Sprinting)
            {
                if (!fallingSound.isPlaying)
                {
                    fallingSound.Play();
                }
            }
            else
            {
                if (fallingSound.isPlaying)
                {
                    fallingSound.Stop();
                }
            }
            // camera rotation
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");
            // The slider value is divided by 10: a slider value of 20 and a mouse delta of 0.5
            // give 1 degree.
            rotationX += mouseX * sensitivitySlider.value / 10f; // scale down the sensitivity slider value
            rotationY -= mouseY * sensitivitySlider.value / 10f;
            rotationY = Mathf.Clamp(rotationY, -90f, 90f);
            // The body only yaws; pitch and roll stay on the camera.
            transform.rotation = Quaternion.Euler(0, rotationX, 0); // Rotate the player on the Y-axis

            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                // Height is halved and the body is moved down half a unit at once. On release the
                // scale is restored without moving back up.
                rb.transform.localScale = new Vector3(1, 0.5f, 1);
                rb.transform.position += Vector3.down * 0.5f;
                Crouching = true;
            }

            if (Input.GetKeyUp(KeyCode.LeftShift))
            {
                rb.transform.localScale = new Vector3(1, 1, 1);
                Crouching = false;
            }

            // Slide logic, momentum-based forward slide
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.W) && isGrounded && !Sliding && !rampSliding && slideCooldown <= 0.1f)
            {
                Vector3 slideDirection = transform.forward;
                rb.AddForce(slideDirection * slideMultiplier, ForceMode.VelocityChange);
                Sliding = true;
                slideCooldown = 0.5f;
            }
            else if (!Input.GetKey(KeyCode.LeftShift) || !Input.GetKey(KeyCode.W) || !isGrounded)
            {
                Sliding = false;
            }

            // Slide on ramp logic
            if (Crouching && rampSliding)
            {
                // Projecting straight down onto the surface under the player gives the downhill
                // direction. On flat ground the projection is zero, so no force is added. Scaling
                // by deltaTime keeps the push per second roughly steady across frame rates.
                if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 1f))
                {
                    Vector3 rampDirection = Vector3.ProjectOnPlane(Vector3.down, hit.normal).normalized;
                    rb.AddForce(rampDirection * Time.deltaTime * 5000);
                }
            }

            // Sliding sound, also along a wall
            if (Sliding || rampSliding || wallRunning || wr.exitingWall)
            {
                if (!slidingSound.isPlaying)
                {
                    slidingSound.Play();
                    
                }
            }
            else
            {
                if (slidingSound.isPlaying)
                {
                    slidingSound.Stop();
                }
            }

            // Limiting speed
            if (currentMovementSpeed > maxSpeed)
            {
                // Keeps the direction and trims the length: a velocity of 120 is cut to 100.
                rb.linearVelocity = rb.linearVelocity.normalized * maxSpeed;
            }
            // Sprinting handling
            if (Input.GetKey(KeyCode.LeftControl) && !Sliding && isGrounded)
            {
                moveSpeed = 25;
                Sprinting = true;
            }
            if (Input.GetKeyUp(KeyCode.LeftControl))
            {
                moveSpeed = 10;
                Sprinting = false;
            }
            if (Sprinting && !isGrounded)
            {
                Sprinting = false;
                moveSpeed = 10;
            }

        }
    }

    /// <summary>
    /// On an AudioSource, pitch also changes playback speed, so values below 1 slow and deepen the
    /// music.
    /// </summary>
    public void slowMusic(float speed)
    {
        music.pitch = speed;
    }

    /// <summary>
    /// Runs on the server for the owning client. The Rpc then applies the pose on every client, the
    /// sender included.
    /// </summary>
    [Command]
    void CmdUpdateArmRotation(Quaternion armRotation, Quaternion foreArmRotation, Quaternion handRotation)
    {
      // Broadcast the updated rotations to all clients
      RpcUpdateArmRotation(armRotation, foreArmRotation, handRotation);
    }

    [ClientRpc]
    void RpcUpdateArmRotation(Quaternion armRotation, Quaternion foreArmRotation, Quaternion handRotation)
    {
       rightArm.rotation = armRotation;
        rightForeArm.rotation = foreArmRotation;
        rightHand.rotation = handRotation;
        
        // Disabling the animator on receivers stops it from overriding the synced bone rotations.
        animator.enabled = false;
    }

    /// <summary>
    /// The server relays to all clients so they turn the animator back on when the grapple ends.
    /// </summary>
    [Command]
    void stopGrappleArmSync() {
        RpcStopGrappleArmSync();
    }

    [ClientRpc]
    void RpcStopGrappleArmSync() {
        animator.enabled = true;
    }


    /// <summary>
    /// The server keeps its own copy and then broadcasts. Receiving clients apply it only to remote
    /// instances, because the owner already set its value locally.
    /// </summary>
    [Command]
    private void CmdSyncJump(bool jumpingState)
    {
        isJumping = jumpingState;
        RpcSyncJump(jumpingState); // Send updated state to all clients
    }

    [ClientRpc]
    private void RpcSyncJump(bool jumpingState)
    {
        if (!isLocalPlayer)
        {
            isJumping = jumpingState;
        }
    }



    /// <summary>
    /// changeFov overwrites targetFOV on every call, so this initial value only applies before the
    /// first call.
    /// </summary>
    public float targetFOV = 60f;
    public float fovSpeed = 5f;
    private float transitionSpeed = 5f;
    /// <summary>
    /// Applies movement on the physics step for the local player only. A ramp slide allows only
    /// sideways steering, a ground slide or hook blocks walking input, and otherwise input is
    /// normalized so diagonals are not faster.
    /// </summary>
    void FixedUpdate()
    {
        if (!isLocalPlayer) return;
        if (!isPaused.isPaused)
        {
            if (rampSliding)
            {
                float horizontalInput = Input.GetAxis("Horizontal");
                movementVector = transform.right * horizontalInput * moveSpeed * Time.fixedDeltaTime;
                rb.MovePosition(rb.position + movementVector);
            }
            else if (!Sliding && !isGrappling.isGrappling)
            {
                float horizontalInput = Input.GetAxis("Horizontal");
                float verticalInput = Input.GetAxis("Vertical");
                Vector3 movement = (transform.right * horizontalInput + transform.forward * verticalInput).normalized;
                // Displacement per step is moveSpeed times frame time: at 10 with a 0.02 second
                // step, that is 0.2 units.
                rb.MovePosition(rb.position + movement * moveSpeed * Time.deltaTime);
            }
            // isJumping blocks repeat jumps while Space is held until OnCollisionEnter clears it
            // on landing. The jump adds 10 units per second of upward velocity, regardless of
            // mass.
            if (Input.GetKey(KeyCode.Space) && isGrounded && !isJumping)
            {
                rb.AddForce(Vector3.up * 10f, ForceMode.VelocityChange);
                jumpingSound.Play();
                isJumping = true;
            }
        }
    }

}
