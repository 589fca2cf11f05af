/*
 * Holds this object three units along its parent's local Z every frame.
 */
using UnityEngine;

public class fastParticles : MonoBehaviour
{

    void Update(){
        transform.localPosition = new Vector3(0f, 0f, 3f);
    }
}
