/*
 * Builds a grayscale texture from Perlin noise and shows it in a RawImage. Each GenerateNoise call
 * creates a fresh texture with a new random offset, optionally quantized into color bands.
 */
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

public class NoiseGenerationTest : MonoBehaviour
{
    [SerializeField]
    private RawImage image;
    [SerializeField]
    private Vector2Int textureSize;
    private Texture2D noiseTexture;
    [SerializeField, Range(0.0f, 20.0f), Header("Common Noise Parameters")]
    private int octaves = 1;
    [SerializeField, Range(0.0f, 100.0f)]
    private float persistance = 1;

    [SerializeField, Range(0.0f, 20.0f), Header("Simplex Noise Parameters")]
    private float frequency = 1;
    [SerializeField, Range(0.0f, 20.0f)]
    private float lacunarity = 1;

    [SerializeField, Range(2, 10), Header("Color Banding")] 
    private int colorBands = 2;

    [SerializeField] private bool useColorBands = true;

    private int bandStep = 1;
    public void GenerateNoise()
    {
        // Band width in byte units, e.g. 4 bands gives 255 / 4 = 63; with banding off the step is
        // 1.
        bandStep = useColorBands ? 255 / colorBands : 1;
        
        noiseTexture = new Texture2D(textureSize.x, textureSize.y, TextureFormat.RGBA32, false);
        // Point filtering keeps band edges hard when the image is scaled up.
        noiseTexture.filterMode = FilterMode.Point;

        var pixels = new Color32[textureSize.x * textureSize.y];
        
        var noise = new PerlinNoise
        {
            offset = new Vector2Int(Random.Range(0, 100), Random.Range(0, 100))
        };

        for (int x = 0; x < textureSize.x; x++)
        {
            for (int y = 0; y < textureSize.y; y++)
            {
                // The sample is scaled by 255 and truncated to a byte.
                byte noiseSample = (byte)(noise.Sample((float)(x) / textureSize.x, (float)y / textureSize.x, octaves, persistance) * 255);
                // Integer division snaps to a band, e.g. with step 63 a sample of 100 gives 100 /
                // 63 = 1, then (1 + 1) * 63 = 126.
                noiseSample = (byte)((noiseSample / bandStep + 1) * bandStep);
                // Pixels are stored row by row, so y selects the row of width textureSize.x.
                pixels[x + y * textureSize.x] = new Color32( noiseSample, noiseSample, noiseSample, 255);
   
            }
        }

        noiseTexture.SetPixels32(pixels);
        // Apply uploads the pixel array set above so the texture shows it.
        noiseTexture.Apply();
        
        image.texture = noiseTexture;
    }
}
