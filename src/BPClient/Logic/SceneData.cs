/*
 * Reads one scene entry from a parsed plist into a SceneData. The scene and preload scene names
 * are cast straight from string entries, and the assetBundles and initializeMethods arrays are
 * copied element by element through ToString. Each uiList entry becomes a UIType and string pair.
 * The preloadBundle and disposeBundle lists are created empty and nothing here fills them.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneFen.Data;

namespace BPClient.Logic
{
    /// <summary>
    /// SceneData.plist에 정의된 Scene 데이터의 Format
    /// 
    ///  </summary>
    public class SceneData
    {
        public string sceneName;
        public string preloadSceneName;
        public List<string> preloadBundle;
        public List<string> assetBundles;
		public List<string> disposeBundle;
		public List<KeyValuePair<UIType,string>> uiList;
		public List<string> initializeMethods;
        public static SceneData LoadFromPlist(PList plist)
        {
            SceneData sceneData = new SceneData();
            sceneData.sceneName = (string)plist["sceneName"];
            sceneData.preloadSceneName = (string)plist["preloadSceneName"];

            sceneData.preloadBundle = new List<string>();
            sceneData.disposeBundle = new List<string>();

            sceneData.assetBundles = new List<string>();

            List<object> listData = (List<object>)plist["assetBundles"];
            foreach (object obj in listData)
            {
                sceneData.assetBundles.Add(obj.ToString());
            }
            sceneData.uiList = new List<KeyValuePair<UIType, string>>();

            PList uiListPList = (PList)plist["uiList"];
            foreach (KeyValuePair<string, object> keyValue in uiListPList)
            {
                // Each uiList key must be a decimal integer string: int.Parse turns "12" into 12,
                // which is then cast to UIType with no check that the enum defines that value. A
                // non-numeric key throws FormatException.
                sceneData.uiList.Add(new KeyValuePair<UIType, string>((UIType)int.Parse(keyValue.Key), (string)keyValue.Value));
            }

            sceneData.initializeMethods = new List<string>();
            listData = (List<object>)plist["initializeMethods"];
            foreach (object obj in listData)
            {
                sceneData.initializeMethods.Add(obj.ToString());
            }
            
            return sceneData;
        }
    }
}
