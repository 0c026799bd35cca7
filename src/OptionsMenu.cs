/*
 * Backs the options screen. Start loads the saved master volume, music volume, mouse sensitivity
 * and fullscreen flag from PlayerPrefs into the controls. Each setter applies its value, shows it
 * with one decimal, and saves it. DefaultSettings restores and saves every default at once. The
 * static defaults are also read by MainMenu when nothing is stored.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    private AudioSource MusicSource;

    [Header("Default Settings")]

    [SerializeField] public static float defaultMasterVolume = 1.0f;
    [SerializeField] public static float defaultMusicVolume = 0.3f;
    [SerializeField] public static float defaultMouseSensitivity = 2.0f;

    [Header("Volume Settings")]

    [SerializeField] private TMP_Text MastervolumeTextValue = null;
    [SerializeField] private Slider MastervolumeSlider = null;

    [Space(10)]

    [SerializeField] private TMP_Text MusicvolumeTextValue = null;
    [SerializeField] private Slider MusicvolumeSlider = null;

    [Space(10)]
    [Header("Mouse Sensitivity")]
    
    [SerializeField] private TMP_Text MouseSensitivityTextValue = null;
    [SerializeField] private Slider MouseSensitivitySlider = null;
    private float tempMouseSens;

    [Header("Graphics Settings")]

    [SerializeField] private Toggle FullscreenToggle = null;

    private bool fullscreen;

    void Start()
    {
        MusicSource = GameObject.Find("Music").GetComponent<AudioSource>();

        MastervolumeSlider.value = PlayerPrefs.GetFloat("masterVolume", defaultMasterVolume);
        MusicvolumeSlider.value = PlayerPrefs.GetFloat("musicVolume", defaultMusicVolume);
        MouseSensitivitySlider.value = PlayerPrefs.GetFloat("mousesensitivity", defaultMouseSensitivity);

        // Stored as 1 or 0; the default of 1 turns fullscreen on when nothing has been saved.
        FullscreenToggle.isOn = System.Convert.ToBoolean(PlayerPrefs.GetInt("fullscreen", 1));
    }

    public void SetMasterVolume(float volume)
    {
        AudioListener.volume = volume;
        // The format 0.0 shows one decimal, e.g. 0.37 as 0.4, while the full value is stored.
        MastervolumeTextValue.text = volume.ToString("0.0");
        PlayerPrefs.SetFloat("masterVolume", AudioListener.volume);
    }

    public void SetMusicVolume(float volume)
    {
        if (MusicSource != null)
            MusicSource.volume = volume;

        MusicvolumeTextValue.text = volume.ToString("0.0");
        PlayerPrefs.SetFloat("musicVolume", volume);
    }

    public void SetMouseSensitivity(float sensitivity)
    {
        MouseSensitivityTextValue.text = sensitivity.ToString("0.0");

        // The saved value is read from the slider, not from the sensitivity argument.
        PlayerPrefs.SetFloat("mousesensitivity", MouseSensitivitySlider.value);
    }

    public void SetFullScreen(bool isFullscreen)
    {
        Resolution currentResolution = Screen.currentResolution;

        if (isFullscreen)
        {
            // When switching on, the window is first sized to the monitor's current resolution; at
            // this point Screen.fullScreen still holds the old mode.
            Screen.SetResolution(currentResolution.width, currentResolution.height, Screen.fullScreen);
        }

        Screen.fullScreen = isFullscreen;

        PlayerPrefs.SetInt("fullscreen", System.Convert.ToInt32(isFullscreen));
    }

    /// <summary>
    /// Applies and saves every default, including fullscreen on, without going through the
    /// individual setters.
    /// </summary>
    public void DefaultSettings()
    {
        AudioListener.volume = defaultMasterVolume;
        MastervolumeSlider.value = defaultMasterVolume;
        MastervolumeTextValue.text = defaultMasterVolume.ToString("0.0");

        if (MusicSource != null)
            MusicSource.volume = defaultMusicVolume;

        MusicvolumeSlider.value = defaultMusicVolume;
        MusicvolumeTextValue.text = defaultMusicVolume.ToString("0.0");

        MouseSensitivitySlider.value = defaultMouseSensitivity;
        MouseSensitivityTextValue.text = defaultMouseSensitivity.ToString("0.0");

        FullscreenToggle.isOn = true;
        Screen.fullScreen = true;

        PlayerPrefs.SetFloat("masterVolume", AudioListener.volume);
        PlayerPrefs.SetFloat("musicVolume", defaultMusicVolume);
        PlayerPrefs.SetFloat("mousesensitivity", MouseSensitivitySlider.value);
        PlayerPrefs.SetInt("fullscreen", System.Convert.ToInt32(FullscreenToggle.isOn));
    }
}
