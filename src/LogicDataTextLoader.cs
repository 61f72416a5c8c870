/*
 * Abstract source of TextAsset data, implemented by a Resources loader and an asset-bundle loader.
 */
using UnityEngine;

public abstract class LogicDataTextLoader
{
    public abstract TextAsset LoadTextAsset(string path);
}
