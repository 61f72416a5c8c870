/*
 * Precomputes integer IDs for Animator parameter and state names through Animator.StringToHash, so
 * code can pass these ints to Animator methods instead of hashing a string on each call. The
 * static readonly fields are filled once, when the class is first used. Each hash comes from the
 * exact string given, so that string must match the name in the Animator Controller character for
 * character.
 */
using UnityEngine;

public static class AnimatorHash
{
    /// <summary>
    /// Animator methods such as SetTrigger, SetBool and Play have overloads that take these int
    /// IDs. An ID is computed even for a name the controller lacks, because the string is not
    /// checked here.
    /// </summary>
    public static readonly int Show = Animator.StringToHash("Show");
    public static readonly int CantSelect = Animator.StringToHash("CantSelect");
    public static readonly int Hint = Animator.StringToHash("Hint");
    public static readonly int Idle = Animator.StringToHash("Idle");
    public static readonly int FirstState = Animator.StringToHash("FirstState");

    public static readonly int Count = Animator.StringToHash("Count");
    public static readonly int Pressed = Animator.StringToHash("Pressed");

    public static readonly int IdleColor = Animator.StringToHash("IdleColor");

    public static readonly int PortalTiyong = Animator.StringToHash("PortalTiyong");
    public static readonly int IntoPortal = Animator.StringToHash("IntoPortal");
    public static readonly int OutFromPortal = Animator.StringToHash("OutFromPortal");

    public static readonly int Flying = Animator.StringToHash("Flying");
    public static readonly int Destroy = Animator.StringToHash("Destroy");

    /// <summary>
    /// The lowercase "tiyong" is hashed as its own string. It gives a different ID from
    /// "PortalTiyong" and matches only a parameter or state spelled exactly "tiyong".
    /// </summary>
    public static readonly int tiyong = Animator.StringToHash("tiyong");

    public static readonly int Action = Animator.StringToHash("Action");
    public static readonly int Action2 = Animator.StringToHash("Action2");
    public static readonly int Tilt = Animator.StringToHash("Tilt");
    public static readonly int Walk = Animator.StringToHash("Walk");
    public static readonly int Hello = Animator.StringToHash("Hello");
    public static readonly int Cry = Animator.StringToHash("Cry");
    public static readonly int Happy = Animator.StringToHash("Happy");
    /// <summary>
    /// The field name drops the underscore but the hashed string keeps it, so this ID matches
    /// "Happy_Loop" in the controller, not "HappyLoop".
    /// </summary>
    public static readonly int HappyLoop = Animator.StringToHash("Happy_Loop");
    public static readonly int Worry = Animator.StringToHash("Worry");
    public static readonly int Use = Animator.StringToHash("Use");
    public static readonly int Clear = Animator.StringToHash("Clear");
    public static readonly int Heart = Animator.StringToHash("Heart");
    public static readonly int Like = Animator.StringToHash("Like");

    public static readonly int MoveToLeft = Animator.StringToHash("MoveToLeft");
    public static readonly int MoveToRight = Animator.StringToHash("MoveToRight");
    public static readonly int MoveToUp = Animator.StringToHash("MoveToUp");
    public static readonly int MoveToDown = Animator.StringToHash("MoveToDown");
    public static readonly int Alert = Animator.StringToHash("Alert");

    public static readonly int Missile = Animator.StringToHash("Missile");
    public static readonly int Bomb = Animator.StringToHash("Bomb");
    public static readonly int SuperBomb = Animator.StringToHash("SuperBomb");
    public static readonly int RainbowHole = Animator.StringToHash("RainbowHole");
    public static readonly int BombMissile = Animator.StringToHash("BombMissile");

    public static readonly int Close = Animator.StringToHash("Close");
    public static readonly int Open = Animator.StringToHash("Open");
}
