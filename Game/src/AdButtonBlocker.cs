/*
 * Sizes an object to the AdMob banner's height and places it at the bottom center of the screen.
 * It also has a helper that turns a width and height into a whole-number aspect ratio.
 */
using UnityEngine;
using System;

public class AdButtonBlocker : MonoBehaviour
{
    int adWidth = 320;
    int adHeight = 50;
    
    // Use this for initialization
    void Start()
    {
       transform.localScale = new Vector3(adWidth / ConversionManager.Instance.PixelsPerUnit, adHeight / ConversionManager.Instance.PixelsPerUnit, 0f);
       // Scales by the banner's real height over the 50-pixel base height.
       transform.localScale *= AdMobAndroid.getAdViewHeight() / (float)adHeight;
       
       Vector3 pos = new Vector3(0.5f, 0f, 5f);
       transform.position = Camera.main.ViewportToWorldPoint(pos);
    }
    
    public static Vector2 GetAspectRatio(int x, int y)
    {
		float decimalAspectRatio = (float)x / (float)y; 
        
        int counter = 0;
        while (true)
        {
            counter++;
            // This tries multipliers 1, 2, 3 and so on until the ratio times the multiplier,
            // rounded to two decimals, is a whole number. For example, 1280x720 gives 1.777...,
            // which first becomes whole at 9 (16.0), so the method returns (16, 9).
            if (Math.Round(decimalAspectRatio * counter, 2) == Mathf.RoundToInt(decimalAspectRatio * counter))
                break;
        }
        
        return new Vector2((float)Math.Round(decimalAspectRatio * counter, 2), counter);
    }
}
