/*
 * Scales a water surface's material to its object's X scale and tints it by team.
 */
using UnityEngine;

public class Water : MonoBehaviour
{
    private Material material;
    public Color angelColor;
    public Color skeletonColor;
    private bool initialized = false;

    // Start is called before the first frame update
    void Start()
    {
        // UpdateColor may run first and initialize; the flag stops the scaling from being applied
        // twice, which would compound it.
        if (!initialized)
            InitializeWater();
            
    }
    /// <summary>
    /// Tiling grows with scale while wavelength and speed shrink by it. At scale 2, a tiling of 3
    /// becomes 6 and a wavelength of 4 becomes 2.
    /// </summary>
    private void InitializeWater() {
        material = GetComponent<MeshRenderer>().material;
        float scale = transform.localScale.x;

        //Texture scale
        Vector2 textureScale = material.mainTextureScale;
        float textureScaleFloat = textureScale.x;
        material.mainTextureScale = new Vector2(textureScaleFloat, textureScaleFloat) * scale;

        //Wavelength scale
        float wavelength = material.GetFloat("_Wavelength");
        material.SetFloat("_Wavelength", wavelength / scale);

        //Speed scale
        float speed = material.GetFloat("_Speed");
        material.SetFloat("_Speed", speed / scale);

        initialized = true;
    }

    public void UpdateColor(int index) {
        if (!initialized)
            InitializeWater();

        // Index 0 gives the angel colour, and any other index gives the skeleton colour.
        if (index == 0)
            material.color = angelColor;
        else
            material.color = skeletonColor;
    }

}
