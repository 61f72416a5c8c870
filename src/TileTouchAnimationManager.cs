/*
 * Drives the "Pressed" animation on board tiles while the player holds a finger on a tile. Each
 * frame Update tests the first touch point against 2D colliders and counts how long it has stayed
 * on the same collider. After m_actionTime seconds, PressNewTiles presses every tile in the
 * matched group that contains the touched tile. ReleasePreviousTiles unpresses them when input is
 * blocked, the touch leaves, lifts or moves onto UI, or the collider changes. m_animators holds
 * the currently pressed animators and is shared by these paths.
 */
using System.Collections.Generic;
using UnityEngine;
using ElneFen.Logic;
using PelbeLor.Library;

public class TileTouchAnimationManager : MonoBehaviour {
    /// <summary>
    /// Collider under the touch point on the previous frame; a different collider this frame
    /// restarts the hold timer.
    /// </summary>
    Collider2D prevCollider;
    public float m_actionTime = 0.5f;
    /// <summary>
    /// Hold time on the current collider in seconds. It stops growing once it reaches m_actionTime,
    /// and any change or loss of collider resets it to 0.
    /// </summary>
    public float m_totalMouseOverTime = 0;
    /// <summary>
    /// Animators set to Pressed=true by PressNewTiles; ReleasePreviousTiles resets and empties this
    /// list.
    /// </summary>
    List<Animator> m_animators = new List<Animator>();

    // Update is called once per frame
    void Update() {
        if( GameManager.Instance.Inputable == false || GameManager.Instance.GameState != GameState.Playing) {
            ReleasePreviousTiles();
            return;
        }

        // With no touch, pos stays at the screen origin and that point is still tested below.
        Vector3 pos = Vector3.zero;
        if( Input.touchCount > 0) {
            Touch t = Input.GetTouch(0);

            if( BPUtillity.IsPointerOverUIObject()){
                ReleasePreviousTiles();
                return;
            }

            pos = t.position;

            if(t.phase == TouchPhase.Canceled || t.phase == TouchPhase.Ended) {
                ReleasePreviousTiles();
                return;
            }
        }
        Vector3 posInWorld = Camera.main.ScreenToWorldPoint( pos );

        Collider2D collider = Physics2D.OverlapPoint( posInWorld );


        if( prevCollider == null && collider == null) {
            return;
        }

        if( collider != null ) {
            // At m_actionTime 0.5 and 60 fps (about 0.0167 s per frame), roughly 30 frames on one
            // collider pass before the press happens.
            if( m_totalMouseOverTime < m_actionTime) {
                m_totalMouseOverTime += Time.deltaTime;
            }

            // Moving onto a new collider releases the old group and starts a fresh count.
            // Returning here skips the press check for this frame.
            if( collider != null && prevCollider != null && collider != prevCollider) {
                m_totalMouseOverTime = 0;
                ReleasePreviousTiles();
                prevCollider = collider;
                return;
            }

            // handle with area
            if( m_totalMouseOverTime >= m_actionTime) {

                Animator newAnimator = collider.GetComponent<Animator>();
               
                if ( newAnimator) {
                    // Skips the work while the group is already pressed. If PressNewTiles added
                    // nothing (no matched group, or every tile skipped), this runs again on each
                    // later frame.
                    if( m_animators.Contains(newAnimator) == false) { 
                        ReleasePreviousTiles();

                        PressNewTiles( newAnimator );
                    }
                }
                else {
                    m_totalMouseOverTime = 0;
                    ReleasePreviousTiles();
                }
            }
        }
        else {
            m_totalMouseOverTime = 0;
            ReleasePreviousTiles();
        }

        prevCollider = collider;
    }

    /// <summary>
    /// Finds the first group in MatchedList that holds a tile at the touched TileView's column and
    /// row. It sets Pressed on each of that group's tiles and records the animators so they can be
    /// released together.
    /// </summary>
    void PressNewTiles( Animator newAnimator) {
        TileView tileView = newAnimator.GetComponent<TileView>();

        if ( tileView == null) {
            return;
        }

        List<Tile> matchedTiles = null; 

        foreach ( List<Tile> tiles in GameManager.Instance.m_tileBoard.MatchedList ) {
            var myMatchedTile = tiles.Find( t => { 
                return t.m_column == tileView.column && t.m_row == tileView.row;
            });

            if ( myMatchedTile != null) {
                matchedTiles = tiles;
                break;
            };
        }

        if ( matchedTiles == null || matchedTiles.Count == 0) {
            return;
        }

        foreach( Tile tile in matchedTiles) {
            // Tiles with a fixing wrapper are left unpressed and are not tracked in m_animators.
            if ( GameManager.Instance.HasFixingWrapper( tile)) {
                continue;
            }

            Animator animator = tile.m_linkedGameObject.GetComponent<Animator>();
            animator.SetBool( "Pressed", true);
            m_animators.Add( animator);
        }
    }


    /// <summary>
    /// Resets Pressed on every tracked animator and empties the list. It is a no-op when nothing is
    /// pressed.
    /// </summary>
    void ReleasePreviousTiles() {
        if (m_animators.Count == 0) {
            return;
        }

        foreach( Animator animator in m_animators) {
            animator.SetBool( "Pressed", false);
        }

        m_animators.Clear();
    }

}
