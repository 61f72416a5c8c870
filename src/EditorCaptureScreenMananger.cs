/*
 * A singleton that renders the main camera into an off-screen texture and writes a 512 by 512 PNG
 * of the current level to disk. SaveScreenLevelImage is a coroutine: it waits for the end of the
 * frame, renders, and reads back the lower-left square. It then detaches and destroys the render
 * texture before encoding and writing the file. IsReadyForCapture is false while a capture is in
 * progress.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using BPProtocol;
using PelbeLor.Library;

public class EditorCaptureScreenMananger :TMonoSingleton<EditorCaptureScreenMananger> {

    const int m_kImageSize = 512;
    const int m_kStepXvalue = 380;
    /// <summary>
    /// CanvasEvents sets this before reloading the stage, and Initialize resets it to false.
    /// </summary>
    public bool IsAllLevelCaptureScreen { get; set; }
    private Camera m_captureCamera = null;
    private bool m_isReadyForCapture = true;
    public bool IsReadyForCapture { get { return m_isReadyForCapture; } }

    public override void Initialize() {
        m_captureCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        IsAllLevelCaptureScreen = false;
    }

    public IEnumerator SaveScreenLevelImage(int level, PlayType pType) {
        if (m_captureCamera == null)
            m_captureCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        m_isReadyForCapture = false;
        
        yield return Yielders.EndOfFrame;
        
        RenderTexture rt = new RenderTexture(892, m_kImageSize, 24);
        m_captureCamera.targetTexture = rt;
        TextureFormat tFormat = TextureFormat.RGB24;
        Texture2D screenShot = new Texture2D(m_kImageSize, m_kImageSize, tFormat, false);

        m_captureCamera.Render();
        RenderTexture.active = rt;
        // Only the lower-left 512 by 512 of the 892-wide render target is read, so the right part
        // of the render is cut off.
        screenShot.ReadPixels(new Rect(0, 0, m_kImageSize, m_kImageSize), 0, 0);

        m_captureCamera.targetTexture = null;
        RenderTexture.active = null;
        rt.Release();
        UnityEngine.Object.Destroy(rt);

        byte[] bytes = screenShot.EncodeToPNG();
        UnityEngine.Object.Destroy(screenShot);

        // For level 7 the path is LevelImages/<type>/<type>0007.png, relative to the working
        // directory. That folder must already exist, or WriteAllBytes throws.
        string fileName = string.Format("LevelImages/{0}/{0}{1}.png", pType.ToString(), level.ToString("0000"));
        File.WriteAllBytes(fileName, bytes);
        m_isReadyForCapture = true;
    }

    public override void Destroy() {
    }
}
