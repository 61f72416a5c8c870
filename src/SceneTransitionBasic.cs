/*
 * Transition with no visuals: progress is ignored, nothing animates and ending runs the callback
 * at once.
 */
using System;
using UnityEngine;

public class SceneTransitionBasic : SceneTransition
{
    public override void SetProgressValue(float p, string d) { }

    public override void PlayAnimation() { isAnimating = false; }

    public override void EndAnimation(Action AnimationDone) { isAnimating = false; AnimationDone(); }
}
