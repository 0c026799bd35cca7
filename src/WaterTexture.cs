using UnityEngine;

public class WaterTexture : MonoBehaviour
{
    public float offsetSpeedX = 1f;
    public float offsetSpeedY = 1f;
    private Material material;
    // Start is called before the first frame update
    void Start()
    {
        CheckMaterial();
    }

    /// <summary>
    /// Must be called before the offset scrolls; until then Update does nothing.
    /// </summary>
    public void CheckMaterial() {
        material = GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        if (material == null)
            return;

        float offsetX = material.mainTextureOffset.x;
        float offsetY = material.mainTextureOffset.y; 

        // Offset grows without bound; texture wrapping keeps the look continuous.
        Vector2 newOffset = new Vector2(offsetX + offsetSpeedX * Time.deltaTime, offsetY + offsetSpeedY * Time.deltaTime);
        material.mainTextureOffset = newOffset;
    }
}
