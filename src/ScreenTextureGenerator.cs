/*
 * Copies the whole current screen into a new mipmapped RGB24 texture of screen size; ReadPixels
 * reads the active render target, so call it after rendering.
 */
using UnityEngine;

public class ScreenTextureGenerator : MonoBehaviour
{
    public static Texture2D GetScreenTexture()
    {
        int width = Screen.width;
        int height = Screen.height;
        Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGB24, true);
        texture2D.ReadPixels(new Rect(0f, 0f, (float)width, (float)height), 0, 0, true);
        texture2D.Apply();
        return texture2D;
    }
}
