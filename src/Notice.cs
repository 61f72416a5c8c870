/*
 * Plain holder pairing a sprite with a message string and a description string, all set together
 * by its constructor.
 */
using PelbeLor.Library;
using UnityEngine;

public class Notice
{
    public Sprite noticeSprite;
    public string messageString;
    public string messageDescription;
    
    public Notice(Sprite sprite, string message, string description)
    {
        noticeSprite = sprite;
        messageString = message;
        messageDescription = description;
    }
}
