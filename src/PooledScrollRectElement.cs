using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row object of a PooledScrollRect. Rows are reused for different data rows, so Setup must
/// set every visual state each time it is called.
/// </summary>
public abstract class PooledScrollRectElement<T> : MonoBehaviour
{
	/// <summary>
	/// Shows allData[placement]; placement is the row's index in the whole data list.
	/// </summary>
	public abstract void Setup(int placement, List<T> allData);
}
