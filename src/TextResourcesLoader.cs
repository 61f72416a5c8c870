/*
 * Loads a TextAsset from Unity Resources, which returns null when nothing is found at path.
 */
using UnityEngine;

public class TextResourcesLoader : LogicDataTextLoader
{
    public override TextAsset LoadTextAsset(string path)
    {
        return Resources.Load<TextAsset>(path);
    }
}
