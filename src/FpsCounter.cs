/*
 * Shows a frames-per-second figure averaged over a fixed interval of time in a TextMeshPro label.
 */
using UnityEngine;
using TMPro;

public class FPSCounter : MonoBehaviour
{
    [Tooltip("Reference to the TextMeshPro component that will display the FPS")]
    public TMP_Text fpsText;
    
    [Tooltip("How frequently to update the FPS display")]
    public float updateInterval = 0.5f;
    
    [Tooltip("Format string for the FPS display")]
    public string displayFormat = "{0} FPS";
    
    private float accumulatedTime = 0f;
    private int framesAccumulated = 0;
    private float timeLeft;
    
    void Start()
    {
        timeLeft = updateInterval;
        

        if (fpsText == null)
        {
            Debug.LogError("FPS Counter: No TextMeshPro component assigned!");
            // Disabling the component stops Update, which would otherwise write to a missing
            // label.
            enabled = false;
        }
    }
    
    void Update()
    {

        timeLeft -= Time.deltaTime;
        // timeScale divided by deltaTime is this frame's rate; at timeScale 1 and a 0.016 s frame
        // it adds 62.5.
        accumulatedTime += Time.timeScale / Time.deltaTime;
        framesAccumulated++;
        
  
        if (timeLeft <= 0f)
        {
   
            // Averages over the frames counted since the last refresh; 30 frames summing to 1800
            // show 60.
            float fps = accumulatedTime / framesAccumulated;
            fpsText.text = string.Format(displayFormat, Mathf.RoundToInt(fps));

            timeLeft = updateInterval;
            accumulatedTime = 0f;
            framesAccumulated = 0;
        }
    }
}
