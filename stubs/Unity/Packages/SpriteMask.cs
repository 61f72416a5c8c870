// Stand-in for the sprite-mask plug-in the character list uses (a component named SpriteMask with
// updateSprites); headless, nothing is masked, so the update has nothing to do.
using UnityEngine;

public partial class SpriteMask : MonoBehaviour
{
    public void updateSprites()
    {
    }
}
