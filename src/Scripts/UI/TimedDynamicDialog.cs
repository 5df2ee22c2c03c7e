/*
 * Shows a dynamic dialog that first passes a timeout to its popup, which must be a
 * TimedPopupDialog or the cast throws.
 */
using System;
using UnityEngine;

public class TimedDynamicDialog : DynamicDialog
{
    public TimedDynamicDialog(Transform xForm) : base(xForm)
    {

    }

    public void Show(string header, string message, Sprite image, bool sdf, Action<int> result, float timeout, params string[] options)
    {
        ((TimedPopupDialog)popupDialog).SetTimeout(timeout);

        // The timeout is set before the base Show runs, so the countdown is ready when the dialog
        // appears.
        base.Show(header, message, image, sdf, result, options);
    }


}
