/*
 * Syncs a tagged flag over the network; each change swaps the first child's skinned mesh material
 * between the infected and Default materials of the scene's Tag.
 */
using Mirror;
using UnityEngine;

public class ObjectStatus : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnTaggedChanged))]
    public bool tagged;
    private void OnTaggedChanged(bool oldValue, bool newValue)
    {
        // Update the material locally and remotely
        if (gameObject.transform.childCount > 0)
        {
            Material material = newValue ? FindObjectOfType<Tag>().infected : FindObjectOfType<Tag>().Default;
            gameObject.transform.GetChild(0).gameObject.GetComponent<SkinnedMeshRenderer>().material = material;
        }

    }
}
