/*
 * Lets the local player set their colour as three whole-number percentages typed into input
 * fields. Each frame it finds the tagged Player object whose parent's NetworkIdentity is the local
 * player and takes that object's PlayerColor. After a half-second wait it fills the fields from
 * the script's randomColor once. From then on, every frame the three fields parse to values from 0
 * to 100, they are passed to ChangeColorFromUI as fractions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Mirror;

public class ColorSetting : NetworkBehaviour
{
    public TMP_InputField settingsR;
    public TMP_InputField settingsG;
    public TMP_InputField settingsB;

    private PlayerColor playerColorScript; // Reference to PlayerColor script
    private bool initialized = false; // Prevents updating inputs every frame

    public GameObject localPlayer;

    void Update(){

        
// The tag sits on a child object, so the local-player check reads the NetworkIdentity on the
// parent; objects without a parent are skipped by the null-conditional.
foreach (GameObject obj in GameObject.FindGameObjectsWithTag("Player")){
    NetworkIdentity networkIdentity = obj.transform.parent?.GetComponent<NetworkIdentity>();
    if (networkIdentity != null && networkIdentity.isLocalPlayer){
        localPlayer = obj;
        break;
    }
}

        if (localPlayer != null){
            playerColorScript = localPlayer.GetComponent<PlayerColor>();
            // initialized only turns true inside delay, after the wait and only when the script
            // was found, so until then this runs again each frame.
            if (!initialized) StartCoroutine(delay());
        }

        if (playerColorScript == null){
            return; // Prevent errors if PlayerColor script isn't found
        }

        // Parse TMP InputField values and apply the color change
        if (int.TryParse(settingsR.text, out int r) &&
            int.TryParse(settingsG.text, out int g) &&
            int.TryParse(settingsB.text, out int b) &&
            r < 101 && g < 101 && b < 101 && r >= 0 && g >= 0 && b >= 0)
        {
            // Each field must parse and lie in 0 to 100 inclusive, or nothing is applied this
            // frame; for example 50, 100 and 0 become 0.5, 1 and 0.
            playerColorScript.ChangeColorFromUI(r / 100f, g / 100f, b / 100f);
        }
    }

    IEnumerator delay(){
        yield return new WaitForSeconds(0.5f);
        if (playerColorScript != null)
        {
            // The colour channels run from 0 to 1 and are shown as rounded percentages, so an r of
            // 0.734 fills the field with 73.
            settingsR.text = Mathf.RoundToInt(playerColorScript.randomColor.r * 100f).ToString();
            settingsG.text = Mathf.RoundToInt(playerColorScript.randomColor.g * 100f).ToString();
            settingsB.text = Mathf.RoundToInt(playerColorScript.randomColor.b * 100f).ToString();
            initialized = true; // Stop reinitializing
        }
    }
}
