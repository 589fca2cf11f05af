/*
 * Fixes the right hand's grip on other players' copies. At start the hand target is parented under
 * the hand bone, so it moves with the bone. Every LateUpdate then sets the target's rotation to
 * the bone's rotation turned by the offset angles.
 */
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
        if (!isLocalPlayer){

            if (rightHandTarget != null && rightHandBone != null){
            // SetParent keeps the target's world pose at this moment, so its distance from the
            // bone stays fixed from now on.
            rightHandTarget.SetParent(rightHandBone);
            }

        }
        
    }

    void LateUpdate(){
        if (isLocalPlayer){
            return;
        }
        
        // The grip is the offset field turned a further 90 degrees about Y.
        Quaternion offset = Quaternion.Euler(this.offset.x, this.offset.y + 90, this.offset.z);

        // The grip is applied on the right, in the bone's own axes; an offset of (0,0,0) leaves
        // the target turned 90 degrees about the bone's local Y.
        rightHandTarget.rotation = rightHandBone.rotation * offset ;
    }
}
