/*
 * A MonoBehaviour holding a static switch between server and local asset bundles, defaulting to
 * Server.
 */
using UnityEngine;

public class EditorSettingScript : MonoBehaviour
{
    public enum AssetBundle
    {
        Server = 0,
        Local = 1
    }

    public static AssetBundle BundleOption = AssetBundle.Server;

    public EditorSettingScript()
    {
    }
}
