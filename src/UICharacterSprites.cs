/*
 * Empty component; UICharacterSelect holds a public field of this type.
 */
using UnityEngine;

public class UICharacterSprites : MonoBehaviour
{
}
