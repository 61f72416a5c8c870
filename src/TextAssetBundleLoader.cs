/*
 * Fetches a TextAsset by name from the "logicdata" bundle through the AssetBundleDownLoader
 * singleton.
 */
using UnityEngine;

public class TextAssetBundleLoader : LogicDataTextLoader
{
    public override TextAsset LoadTextAsset(string assetName)
    {
        return PelbeLor.Library.TMonoSingleton<AssetBundleDownLoader>.Instance.GetAsset<TextAsset>("logicdata", assetName);
    }
}
