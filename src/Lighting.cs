/*
 * Fires random lightning strikes. Update keeps the next strike time and starts the ShowLighting
 * coroutine each time it passes. The coroutine plays a random thunder clip, bursts one random
 * child particle system, lights the child light at full intensity and tints the skybox halo, then
 * fades the light and the tint back together. Start must run first, because it caches the
 * components and sets the skybox to its normal color.
 */
using System.Collections;
using UnityEngine;

public class Lighting : MonoBehaviour
{
    [Header("Stats")]
    public Vector2 lightingDelay = new Vector2(2.0f, 4.0f);
    public float lightingDuration = 0.1f;

    private Light light;
    private AudioSource audioSrc;
    private ParticleSystem[] particleSystems;

    [Header("Skybox Colors")]
    public Color normalColor;
    public Color LightingColor;

    [Header("Sounds")]
    public AudioClip[] thunderSounds;

    private float nextLightingAt;

    private void Start()
    {
        audioSrc = GetComponent<AudioSource>();
        light = GetComponentInChildren<Light>();
        particleSystems = GetComponentsInChildren<ParticleSystem>();

        light.enabled = false;

        RenderSettings.skybox.SetColor("_SunHaloColor", normalColor);

        // Read as an absolute Time.time value, so with the default range the first strike comes 2
        // to 4 seconds into play.
        nextLightingAt = Random.Range(lightingDelay.x, lightingDelay.y);
    }

    private void Update()
    {
        if (Time.time >= nextLightingAt)
        {
            // Sometimes create double lighting instance
            if (Random.Range(0f, 1f) < 0.3f)
            {
                // A roll under 0.3 puts the next strike 0.6 s later, giving a double flash.
                nextLightingAt = Time.time + 0.6f;
            }
            else
            {
                nextLightingAt = Time.time + Random.Range(lightingDelay.x, lightingDelay.y);
            }

            StartCoroutine(ShowLighting());
        }
    }

    IEnumerator ShowLighting()
    {
        audioSrc.pitch = Random.Range(0.9f, 1.8f);
        int thunderIndex = Random.Range(0, thunderSounds.Length);
        // Random.Range with ints excludes the max, so the index stays in range; thunderSounds and
        // particleSystems must not be empty.
        audioSrc.PlayOneShot(thunderSounds[thunderIndex], Random.Range(0.1f, 0.3f));

        int particleIndex = Random.Range(0, particleSystems.Length);
        particleSystems[particleIndex].Play();

        light.enabled = true;
        light.intensity = 1.0f;

        Material skyboxMat = RenderSettings.skybox;
        skyboxMat.SetColor("_SunHaloColor", LightingColor);

        // Fade speeds use each channel's gap, so every channel reaches normalColor in
        // lightingDuration, in step with the light. E.g. a gap of 0.5 with a duration of 0.1 gives
        // 5 per second, about 0.083 per frame at 60 fps.
        float redDifference = Mathf.Abs(LightingColor.r - normalColor.r);
        float greenDifference = Mathf.Abs(LightingColor.g - normalColor.g);
        float blueDifference = Mathf.Abs(LightingColor.b - normalColor.b);

        while (light.intensity > 0)
        {
            // Intensity falls 1/lightingDuration per second, so from 1.0 it reaches exactly 0
            // after lightingDuration and the loop ends.
            light.intensity = Mathf.MoveTowards(light.intensity, 0, (1 / lightingDuration) * Time.deltaTime);

            Color skyboxColor = skyboxMat.GetColor("_SunHaloColor");

            skyboxColor.r = Mathf.MoveTowards(skyboxColor.r, normalColor.r, (redDifference / lightingDuration) * Time.deltaTime);
            skyboxColor.g = Mathf.MoveTowards(skyboxColor.g, normalColor.g, (greenDifference / lightingDuration) * Time.deltaTime);
            skyboxColor.b = Mathf.MoveTowards(skyboxColor.b, normalColor.b, (blueDifference / lightingDuration) * Time.deltaTime);

            skyboxMat.SetColor("_SunHaloColor", skyboxColor);

            yield return null;
        }

        // Snaps to the exact normal color in case a channel has not fully arrived when the light
        // reaches 0.
        skyboxMat.SetColor("_SunHaloColor", normalColor);
        light.enabled = false;
    }
}
