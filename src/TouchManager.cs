/*
 * Forwards the first touch to GameManager: OnInputBegin when the touch starts and OnInputEnd when
 * it ends. Touches over UI are ignored, and so are ends outside the main camera's pixel rectangle.
 */
using UnityEngine;
using DG.Tweening;
using PelbeLor.Library;

public class TouchManager : TMonoSingleton<TouchManager> {
    private GameObject                          m_selectedObject = null;    
    /// <summary>
    /// Set on a Began phase and cleared only when no finger is down. An end is therefore forwarded
    /// only if a begin was seen since the screen was last empty.
    /// </summary>
    private bool                                isTouchBegan = false;

    public override void Destroy() {
    }

    void Start() {
    }

    void Update() {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);

            // Returns before the flag is changed, so a touch that begins over UI never sets
            // isTouchBegan.
            if ( BPUtillity.IsPointerOverUIObject() )
            {
                return;
            }

            if ( touch.phase == TouchPhase.Began )
            {
                isTouchBegan = true;
                GameManager.Instance.OnInputBegin( touch.position );
            }

            if ( isTouchBegan && touch.phase == TouchPhase.Ended )
            {
                // ignore touch that ends outside of game screen
                if (Camera.main.pixelRect.Contains(touch.position) == false)
                {
                    return;
                }

                GameManager.Instance.OnInputEnd( touch.position );
            }
        }
        else
        {
            isTouchBegan = false;
        }
    }

    public override void Initialize() {

    } 
}
