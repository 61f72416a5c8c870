/*
 * Binds the generic pooled scroll list to UIHeartData rows drawn by UIHeartItem.
 */
using UnityEngine;

public class UIHeartList : PooledScrollRect< UIHeartData , UIHeartItem >
{

}
