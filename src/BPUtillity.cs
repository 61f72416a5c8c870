/*
 * Static helpers for Unity code: coroutines that run a callback after a wait, an animation or a
 * move, recursive layer setting, a deep copy through binary serialization, image sizing, a pointer
 * hit test and hex color parsing. The methods share no state. The returned IEnumerators do nothing
 * until a MonoBehaviour starts them as coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine.UI;
using System.Globalization;
using UnityEngine.EventSystems;

public class BPUtillity : MonoBehaviour
{
    /// <summary>
    /// Measures wall-clock UTC ticks rather than Time.deltaTime, so time scale and pauses don't
    /// stretch the wait. It checks once per frame, so EndFunc runs on the first frame after
    /// limitTime seconds. With limitTime &lt;= 0 it runs at once, with no frame waited.
    /// </summary>
    static public IEnumerator SleepEndEvent(Action EndFunc, float limitTime)
    {
        long startTime = System.DateTime.UtcNow.Ticks;
        float updateTime = 0;

        while (updateTime < limitTime)
        {
            // A tick is 100 ns, so multiplying by 1e-7 gives seconds; for example, 15,000,000
            // ticks is 1.5 s.
            updateTime = (System.DateTime.UtcNow.Ticks - startTime) * 0.0000001f;
            yield return null;
        }
        EndFunc();
    }

    public static void SetLayerRecursively(GameObject go, int layerNumber)
    {
        if (go == null) return;
        // Passing true includes inactive children, and go's own Transform is in the result, so the
        // root changes too.
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }
    public static void SetSortingLayer(GameObject go, int layerNumber)
    {
        if (go == null) return;
        // The value is assigned as a sorting layer ID, so callers must pass an ID rather than a
        // position in the sorting layer list.
        foreach (SpriteRenderer renderObject in go.GetComponentsInChildren<SpriteRenderer>(true))
        {
            renderObject.sortingLayerID = layerNumber;
        }
    }

    /// <summary>
    /// Unlike SleepEndEvent, this uses scaled Time.deltaTime, and the first move happens one frame
    /// after start. Lerp clamps t at 1, so the last step lands exactly on endPos: with limitTime
    /// 0.5 and 0.3 s frames, t goes 0.6 then 1.2, which clamps to endPos.
    /// </summary>
    static public IEnumerator LocalPositionMove(Transform moveObjectTransform, Vector3 startPos, Vector3 endPos, float limitTime, Action endFucn = null)
    {
        float elapsedTime = 0.0f;
        while (true)
        {
            yield return null;
            elapsedTime = elapsedTime + Time.deltaTime;
            moveObjectTransform.localPosition = Vector3.Lerp(startPos, endPos, (elapsedTime / limitTime));
            if (elapsedTime >= limitTime)
            {
                elapsedTime = 0.0f;
                break;
            }
        }
        if (endFucn != null)
            endFucn();
        yield return null;
    }

    /// <summary>
    /// Deep copy made by serializing into memory and reading back. src and everything it references
    /// must be serializable or Serialize throws, and the cast throws if the result isn't a T.
    /// </summary>
    public static T CopyData<T>(object src)
    {
        MemoryStream memoryStream = new MemoryStream();
        var formatter = new BinaryFormatter();
        formatter.Serialize(memoryStream, src);
        memoryStream.Seek(0, SeekOrigin.Begin);
        return (T)formatter.Deserialize(memoryStream);
    }

    /// <summary>
    /// Polls layer 0 each frame until the state named playKey is current, then waits that state's
    /// length in wall-clock seconds. If the state is never entered, the coroutine never ends.
    /// </summary>
    public static IEnumerator ActionEndAnimation(Animator animator, string playKey, Action endEvent = null)
    {
        yield return new WaitForEndOfFrame();
        AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0);
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName(playKey))
        {
            yield return null;
        }
        // This is read again here so the length belongs to playKey, not to the state current when
        // waiting began.
        currentState = animator.GetCurrentAnimatorStateInfo(0);
        float updateTime = 0;
        long startTime = System.DateTime.UtcNow.Ticks;
        while (updateTime <= currentState.length)
        {            
            updateTime = (System.DateTime.UtcNow.Ticks - startTime) * 0.0000001f;
            yield return null;
        }
        if (endEvent != null)
        {
            endEvent();
        }
    }

    /// <summary>
    /// With rate 0, the native size is shrunk, keeping its aspect ratio, to fit a square whose side
    /// is the old width. For example, width 100 with native 200x50 scales by 0.5 to 100x25, while
    /// native 80x40 stays as is. Any other rate simply multiplies the native size.
    /// </summary>
    public static void SetImageNativeSize( Image image, float rate = 0 )
    {
        float minSize = image.rectTransform.sizeDelta.x;        
        image.SetNativeSize();
        if (rate == 0)
        {
            if (image.rectTransform.sizeDelta.x > minSize
            || image.rectTransform.sizeDelta.y > minSize)
            {
                float tempMaxSize = image.rectTransform.sizeDelta.x > image.rectTransform.sizeDelta.y ? image.rectTransform.sizeDelta.x : image.rectTransform.sizeDelta.y;
                tempMaxSize = minSize / tempMaxSize;
                image.rectTransform.sizeDelta = image.rectTransform.sizeDelta * tempMaxSize;
            }
        }
        else
        {
            image.rectTransform.sizeDelta = image.rectTransform.sizeDelta * rate;
        }
    }
    public static bool IsPointerOverUIObject()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        // Needs EventSystem.current to be non-null. A hit from any registered raycaster counts,
        // not only UI graphics.
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    /// <summary>
    /// Expects 6 or 8 hex digits with no leading '#'. Fewer than 6 characters makes Substring
    /// throw, and non-hex digits make Parse throw. Any length other than 8 keeps alpha 255, so
    /// "FF8000" gives r=255, g=128, b=0, a=255.
    /// </summary>
    static public Color hexToColor(string hex)
    {
        byte alpha = 255; // 투명도 값 기본 초기화
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        if (hex.Length == 8) // 알파값이 포함되어 있다면
        {
            alpha = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        }
        return new Color32(r, g, b, alpha);
    }
}
