using TMPro;
using UnityEngine;

public class MusicControl : MonoBehaviour
{
    public UnityEngine.UI.Slider musicSlider;
    public AudioSource musicSource;
    public TMP_Text volumeText;
    private GameObject localPlayer;
    public ColorSetting colorSetting;

    // Update is called once per frame
    void Update()
    {
        // The music source is taken from the local player once the colour setting has found it;
        // until then there is nothing to control.
        if (musicSource == null)
        {
            localPlayer = colorSetting.localPlayer;
            if (localPlayer == null) return;
            movement player = localPlayer.GetComponent<movement>();
            musicSource = player.music;
            
        }
        if (musicSlider != null)
        {
            float volumeValue = musicSlider.value;
            // The slider is read as 0 to 1 volume and shown as a whole percentage, for example
            // 0.75 shows 75.
            volumeValue *= 100;
            volumeText.text = volumeValue.ToString("F0");
            musicSource.volume = musicSlider.value;
        }
    }
}
