/*
 * Small Unity helpers: setters for a single component of a Transform's local position or scale, an
 * Image sprite switch, and list-index, bool and time utilities.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelbeLor.Library {
	public static class ExtensionMethods {
		public static void ChangePosition(this RectTransform rect, Vector3 pos){
			rect.anchoredPosition3D = pos;
		}

		public static void DisableSprite(this Image image){
			image.color = Color.clear;
			image.sprite = null;
		}

		public static void EnableSprite(this Image image, Sprite sprite, bool useNativeSize = false, bool useSpritePivot = false) {
			if(null == sprite) {
				// A null sprite hides the image by making it transparent and clearing its sprite.
				DisableSprite(image);
				return;
			}
			
			// A white tint shows the sprite in its own colors.
			image.color = Color.white;
			image.sprite = sprite;
			if(useNativeSize) {
				image.SetNativeSize();
			}
			
			if(useSpritePivot) {
			}
		}
		public static void LocalPositionSetX(this Transform tr, float x){
			// Transform.localPosition returns a copy, so a component is changed by assigning a
			// whole new vector.
			tr.localPosition = new Vector3(x, tr.localPosition.y, tr.localPosition.z);
		}
		public static void LocalPositionSetY(this Transform tr, float y){
			tr.localPosition = new Vector3(tr.localPosition.x, y, tr.localPosition.z);
		}
		public static void LocalPositionSetZ(this Transform tr, float z){
			tr.localPosition = new Vector3(tr.localPosition.x, tr.localPosition.y, z);
		}
		public static void LocalScaleSetX(this Transform tr, float x){
			tr.localScale = new Vector3(x, tr.localScale.y, tr.localScale.z);
		}
		public static void LocalScaleSetY(this Transform tr, float y){
			tr.localScale = new Vector3(tr.localScale.x, y, tr.localScale.z);
		}
		
		public static int GetLastIndex(this System.Collections.Generic.List<int> list){
			return list.GetLastIndex<int> ();
		}
		/// <summary>
		/// Returns 0 for both an empty list and a one-item list, so this value alone cannot tell
		/// them apart.
		/// </summary>
		public static int GetLastIndex<T>(this System.Collections.Generic.List<T> list){
			if(list.Count > 0){
				return list.Count - 1;
			}
			return 0;
		}
		/// <summary>
		/// b is a copy, so the caller's variable is unchanged and only the returned negation
		/// matters.
		/// </summary>
		public static bool ReverseValue(this bool b){
			if(true == b){
				b = false;
			}else{
				b = true;
			}
			return b;
		}

		/// <summary>
		/// UtcNow minus Now is the negative of the local UTC offset, so subtracting it adds the
		/// offset. At UTC+9, 00:00 UTC becomes 09:00.
		/// </summary>
		public static System.DateTime TimeDifferenceApplied(this System.DateTime utcNowTime){
			System.TimeSpan td = System.DateTime.UtcNow - System.DateTime.Now;
			return utcNowTime - td;
		}
	}
}
