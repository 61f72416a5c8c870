/*
 * Holds one public callback, ButtonClicked, that takes an int.
 */
using System;

public class PopupViewDelegate
{
    public Action<int> ButtonClicked;
}
