using UnityEngine;
using Mirror;

public class inverseKinematics : NetworkBehaviour
{

    public Animator animator;

    [Header("IK Weights")]
    public float blendSpeed = 50f;

    [Header("Offset")]
    public Vector3 offset;

    [Header("Grip Targets")]
    public Transform rightHandTarget;
    public Transform rightHandBone;


    void Start(){
        // Remote players get the hand target parented to the bone, so it follows the animated
        // hand.
        if (!isLocalPlayer){

            if (rightHandTarget != null && rightHandBone != null){
            rightHandTarget.SetParent(rightHandBone);
            }

        }
        
    }

    /// <summary>
    /// The local player skips this; only remote copies have the target rotation rebuilt from the
    /// bone each frame.
    /// </summary>
    void LateUpdate(){
        if (isLocalPlayer){
            return;
        }
        
        // The Y component is built from the target's X angle plus 90 degrees, not its Y angle.
        Quaternion offset = Quaternion.Euler(rightHandTarget.rotation.eulerAngles.x, rightHandTarget.rotation.eulerAngles.x + 90, rightHandTarget.rotation.eulerAngles.z);

        rightHandTarget.rotation = rightHandBone.rotation * offset ;
    }
}
