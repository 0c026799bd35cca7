/*
 * Switches a map between two looks, index 0 and index 1, covering props, ground materials, lights,
 * skybox and water. Start collects the objects tagged Undead and Alive and then applies look 0.
 * SetIndex can be called again later and runs each setter in turn.
 */
using UnityEngine;

public class SceneSettings : MonoBehaviour {
    [Header("Props")]
    public GameObject angelProps;
    public GameObject undeadProps;

    [Header("Ground")]
    public GameObject[] Ground;
    public int grassIndex;
    public Material[] angelGrass;
    public Material[] undeadGrass;

    [Header("Skybox")]
    public Material angelSkybox;
    public Material undeadSkybox;

    [Header("Water")]
    public Water water;

    // teleporters
    Teleporter[] tele;

    // light
    GameObject[] undeadLights, aliveLights;

    private void Start() {
        undeadLights = GameObject.FindGameObjectsWithTag("Undead");
        aliveLights = GameObject.FindGameObjectsWithTag("Alive");

        SetIndex(0);
    }

    public void SetIndex(int index) {
        // Both prop roots are hidden first. An index other than 0 or 1 therefore leaves all props
        // off, while grass, lights and skybox take the undead branch.
        angelProps.SetActive(false);
        undeadProps.SetActive(false);

        SetupProps(index);
        SetGrass(index);
        SetLights(index);
        SetSkybox(index);
        SetWater(index);
    }

    private void SetupProps(int index) {
        if (index == 0) {
            undeadProps.SetActive(false);
            angelProps.SetActive(true);
        } else if (index == 1) {
            angelProps.SetActive(false);
            undeadProps.SetActive(true);
        }
    }

    private void SetGrass(int index) {
        // Skipped when no ground is assigned. Otherwise angelGrass and undeadGrass need one entry
        // for each Ground element, matched by position.
        if (Ground.Length == 0 || Ground[0] == null || angelGrass == null || undeadGrass == null) return;

        for (int i = 0; i < Ground.Length; i++) {
            Material myMaterial = index == 0 ? angelGrass[i] : undeadGrass[i];
            // Renderer.materials returns a copy of the array, so the edited copy has to be
            // assigned back for the swap to take effect.
            var materials = Ground[i].GetComponent<MeshRenderer>().materials;
            materials[grassIndex] = myMaterial;
            Ground[i].GetComponent<MeshRenderer>().materials = materials;
        }
    }

    private void SetLights(int index) {
        // Lights are gathered only in Start, and FindGameObjectsWithTag returns active objects
        // only.
        if (aliveLights == null || undeadLights == null) return;

        Debug.Log(undeadLights.Length + " & " + aliveLights.Length);

        if (index == 0) {
            foreach (var g in aliveLights) g.SetActive(true);
            foreach (var g in undeadLights) g.SetActive(false);
        }
        else {
            foreach (var g in undeadLights) g.SetActive(true);
            foreach (var g in aliveLights) g.SetActive(false);
        }
    }

    private void SetSkybox(int index) {
        if (angelSkybox == null || undeadSkybox == null) return;

        if(index == 0) {
            RenderSettings.skybox = angelSkybox;
        } else {
            RenderSettings.skybox = undeadSkybox;
        }
    }

    private void SetWater(int index) {
        if (water == null) return;
        water.UpdateColor(index);
    }
}
