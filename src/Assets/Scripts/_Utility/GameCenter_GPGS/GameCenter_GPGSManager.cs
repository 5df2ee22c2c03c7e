/*
 * Adds one sign-in component to Global's game object through Create. Its Awake starts
 * Social.localUser.Authenticate, and the callback stores the result in static flags and raises
 * SignedInEvent with the success value.
 */
using UnityEngine;
using System;

public class GameCenter_GPGSManager : MonoBehaviour
{
    public static GameCenter_GPGSManager instance = null;

    public static event System.Action<bool> SignedInEvent;

    static bool _signInDialogAllowed;

    public static void Create()
    {
        if (instance != null)
        {
            return;
        }

        instance = Global.instance.gameObject.AddComponent<GameCenter_GPGSManager>();
    }

    public static bool UserSignInComplete
    { get; private set; }

    public static bool SignInPending
    { get; private set; }

    public static bool UserSignedIn
    { get; private set; }

    public static bool SignInDialogAllowed
    {
        get
        {
            return _signInDialogAllowed;
        }
        set
        {
            _signInDialogAllowed = value;

            if (value == false)
            {
                return;
            }
        }
    }

    public static void SignIn()
    {
        SignInPending = true;
        // SignInPending stays true until the callback runs. After any callback, UserSignInComplete
        // is true even when sign-in failed, and UserSignedIn holds the actual result.
        Social.localUser.Authenticate(success =>
        {
            SignInPending = false;
            UserSignInComplete = true;
            UserSignedIn = success;
            if (SignedInEvent != null) SignedInEvent(success);
        });
    }

    void Awake()
    {
        SignIn();
    }
}
