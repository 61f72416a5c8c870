/*
 * Places one pooled child for each UnderlayObject and lets each object bind itself to its child.
 * Children are paired with objects in dictionary enumeration order, and the pool grows but never
 * shrinks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnderlayObjectBoardView : MonoBehaviour {

    public GameObject m_underlayObjectPrefab;

    public void Refresh(Dictionary<int, UnderlayObject> m_underlayObjectDict)
    {
        int childCountToMake = m_underlayObjectDict.Count;
        while (transform.childCount < childCountToMake)
        {
            GameObject go = Instantiate(m_underlayObjectPrefab);
            go.transform.SetParent(transform);
        }

        IEnumerator iTor = transform.GetEnumerator();

        var iter = m_underlayObjectDict.GetEnumerator();
        // Children beyond the dictionary's count are left as they are, because Initialize
        // reactivates only the objects it is given.
        while (iter.MoveNext())
        {
            iTor.MoveNext();
            Transform childTransform = (Transform)iTor.Current;

            iter.Current.Value.Initialize(childTransform.gameObject);
        }
    }
}
