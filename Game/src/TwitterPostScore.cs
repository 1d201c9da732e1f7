/*
 * Posts the score picture to Twitter from a button, logging in first when needed, and plays a bird
 * flying animation on request. While enabled, it registers itself as Instance and routes
 * TwitterManager login and request events to SocialMediaManager callbacks. It removes those same
 * handlers in OnDisable. ClickEvent posts at once when logged in. Otherwise it starts login and
 * WaitForLogin, which waits for other-app focus to clear and then posts or logs a cancelled login.
 */
using UnityEngine;
using System.Collections;

public class TwitterPostScore : MonoBehaviour
{
    public static TwitterPostScore Instance;

    [SerializeField]
    private Transform _bird;

    [SerializeField]
    private Transform _offScreenPoint;

    [SerializeField]
    private TweenTransform _flyTween;

    private bool _clicked;

    public bool Clicked
    {
        get { return _clicked; }
        set { _clicked = value; }
    }

    void OnEnable()
    {
        // Instance holds the most recently enabled copy and is not reset when that copy is
        // disabled.
        Instance = this;
        // Adding here and removing the same handlers in OnDisable stops duplicates when the object
        // is toggled; SocialMediaManager.Instance must already exist when this runs.
        TwitterManager.loginSucceededEvent += SocialMediaManager.Instance.TWTLoginSucceededCallback;
        TwitterManager.loginFailedEvent += SocialMediaManager.Instance.TWTLoginFailedCallback;
        TwitterManager.requestDidFinishEvent += SocialMediaManager.Instance.TWTRequestSucceededCallback;
        TwitterManager.requestDidFailEvent += SocialMediaManager.Instance.TWTRequestFailedCallback;
    }

    /// <summary>
    /// Determines if the user is logged in, if they are it uploads the picture to Twitter
    /// otherwise it logs them in and waits for a focus change
    /// </summary>
    public void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            if (TwitterCombo.isLoggedIn() == true)
            {
                SocialMediaManager.Instance.DebugMsg += "We are logged in to Twitter.  Attempting to post picture.\n";
                StartCoroutine(SocialMediaManager.Instance.TWTPostPicture());
            }
            else
            {
                SocialMediaManager.Instance.DebugMsg += "We are not logged in to Twitter.  Attempting to login.\n";
                SocialMediaManager.Instance.TWTLogin();
                StartCoroutine(WaitForLogin());
            }
        }
        else
        {
            Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
        }
    }

    private IEnumerator WaitForLogin()
    {
        // Waits one frame first, so OtherAppFocus is first read on the frame after TWTLogin was
        // called.
        yield return null;
        while (SocialMediaManager.Instance.OtherAppFocus)
        {
            yield return null;
        }

        if (TwitterCombo.isLoggedIn())
        {
            StartCoroutine(SocialMediaManager.Instance.TWTPostPicture());
        }
        else
        {
            FlurryCombo.Instance.LogEvent("Twitter_Login_Cancelled");
            UpsightManager.CustomEvent("Cancelled", "Social_Media", null, "Twitter", "Login");
        }
    }

    /// <summary>
    /// Sets the first key of the curve to startingPosition. The last key becomes endingPosition
    /// minus 3 × conversion when an ending is given (any value above -999), otherwise it is
    /// multiplied by conversion. Example: conversion 2 and ending 10 give a last value of 4. The
    /// curve needs at least one key.
    /// </summary>
    private void ScaleKeyframesToScreenSize(ref AnimationCurve curve, float conversion, float startingPosition, float endingPosition = -1000)
    {
        // Scale the keyframe curves to the orthographic size
        Keyframe[] keyframes = new Keyframe[curve.keys.Length];
        // AnimationCurve.keys returns a copy, so the edited keys must be built into a new curve
        // that replaces the caller's through ref.
        keyframes = curve.keys;
        keyframes[0].value = startingPosition; //Currently only need this for the x value.

        if (endingPosition > -999)
        {
            keyframes[keyframes.Length - 1].value = (endingPosition - (conversion * 3));
        }
        else
        {
            keyframes[keyframes.Length - 1].value *= conversion;
        }

        curve = new AnimationCurve(keyframes);
    }

    /// <summary>
    /// Used to play the flying animation when the view controller is presented on iOS
    /// </summary>
    public void PlayFlyingAnimation()
    {
        // Starts the bird's sprite animation and enables the tween component so its movement
        // begins.
        _bird.GetComponent<UISpriteAnimation>().Play();
        _flyTween.enabled = true;
    }

    private void OnDisable()
    {
        TwitterManager.loginSucceededEvent -= SocialMediaManager.Instance.TWTLoginSucceededCallback;
        TwitterManager.loginFailedEvent -= SocialMediaManager.Instance.TWTLoginFailedCallback;
        TwitterManager.requestDidFinishEvent -= SocialMediaManager.Instance.TWTRequestSucceededCallback;
        TwitterManager.requestDidFailEvent -= SocialMediaManager.Instance.TWTRequestFailedCallback;
    }
}
