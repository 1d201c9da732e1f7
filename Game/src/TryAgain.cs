using System;
using UnityEngine;

public class TryAgain : MonoBehaviour
{
    public AudioClip BtnClick;

    /// <summary>
    /// Counted down during the zoom as well as the ad wait, so zoom time comes out of the same
    /// _maxWaitTime budget.
    /// </summary>
    private float _waitCounter; //time to wait before loading into the new level.
    [SerializeField] private float _maxWaitTime = 1.0f;  //max time to wait before loading into the new level.
    /// <summary>
    /// Static, so it survives the scene reload below and counts timeouts across runs; from 3 on,
    /// runs never wait for an ad.
    /// </summary>
    private static int _timeOutCounter = 0; //timer counter that increments when TryAgain buttons failed to launch the game in the allotted time.

    private DataRangeGrouping _timeGrouping;
    private DataRangeGrouping _scoreGrouping;

    /// <summary>
    /// Builds the analytics buckets. Each range is (min, max] and uses the stride at the same
    /// index.
    /// </summary>
    public TryAgain()
    {
        var ranges = new System.Collections.Generic.List<int[]>(){
            new int[]{-1, 20},
            new int[]{20, 45},      
            new int[]{45, 120},     
            new int[]{120, 300},    
            new int[]{300, Int32.MaxValue}

        };
        var strides = new System.Collections.Generic.List<int>() {
            2,
            5,
            15,
            30,
            300

        };

        // Run time buckets: up to 20s in 2s steps, then 5s, 15s and 30s steps; above 300s falls in
        // the last range, in 300s steps.
        _timeGrouping = new DataRangeGrouping(ranges, strides);

        ranges = new System.Collections.Generic.List<int[]>(){
            new int[]{-1, 30},
            new int[]{30, 90},      
            new int[]{90, 150},     
            new int[]{150, 500},    
            new int[]{500, Int32.MaxValue}

        };
        strides = new System.Collections.Generic.List<int>() {
            1,
            5,
            10,
            30,
            500

        };

        // Score buckets: up to 30 exact (stride 1), then 5, 10 and 30 wide; above 500 falls in the
        // last range, 500 wide.
        _scoreGrouping = new DataRangeGrouping(ranges, strides);
    }


    public void ClickEvent()
    {
        //to decline sending scores request
        SocialMediaManager.Instance.LeaderboardLoaded = false;

        Interface.Instance.CurrentGameState = Enums.GameState.Hidden;

        FlurryCombo.Instance.LogEvent("try_again");
        UpsightManager.CustomEvent("Try_Again", "End_Of_Run", null, null, null);

        _timeGrouping.data = Mathf.RoundToInt(Interface.Instance.SessionTime);
        _scoreGrouping.data = Interface.Instance.Score;
        FlurryCombo.Instance.LogEvent("run_length" + RangeName(_timeGrouping));
        FlurryCombo.Instance.LogEvent("run_score" + RangeName(_scoreGrouping));

        FlurryCombo.Instance.LogEvent("death_cause_" + Player.CauseOfDeath);
        var parameters = new System.Collections.Generic.Dictionary<string, string>();
        parameters.Add("collider", Player.DeathComponent[1]);
        FlurryCombo.Instance.LogEventWithParameters("death_component_" + Player.DeathComponent[0], parameters);

        parameters.Clear();
        parameters.Add("Time_Lasted", _timeGrouping.data.ToString());
        parameters.Add("Score", _scoreGrouping.data.ToString());
        parameters.Add("Cause_of_Death", Player.CauseOfDeath);
        parameters.Add("Level_Component", Player.DeathComponent[0]);
        parameters.Add("Component_Collider", Player.DeathComponent[1]);
        FlurryCombo.Instance.LogEventWithParameters("run_info", parameters);

        // Disabled so further taps cannot start a second WaitForBeep while this one runs.
        collider.enabled = false;
        StartCoroutine(WaitForBeep());
    }

    /// <summary>
    /// This method handles the playing of the beep sound and waits for an AD to load if we are supposed to show an ad.  
    /// 
    /// Note: if there are an ad timed out errors in a row, assume something is wrong and just load the game.  
    /// </summary>
    private System.Collections.IEnumerator WaitForBeep()
    {

        ZoomTransitioner.Instance.ZoomIn();
        audio.Play();


        yield return null;
        //time to pulse
        _waitCounter = _maxWaitTime;

       
        while (ZoomTransitioner.Instance.Zooming == true)
        {
            _waitCounter -= Time.deltaTime;
            yield return null;
        }
        
        // Only waits for an ad after at least 3 runs, with network, no completed purchase, ads
        // allowed and fewer than 3 earlier timeouts.
        if (_timeOutCounter < 3 && Interface.Instance.NumOfRuns >= 3 && Interface.Instance.NetworkReachable && !Interface.Instance.CompletedIAP && Interface.Instance.CanShowAds) 
        {
            // Ends on an ad loading, an ad error, or the shared counter running out.
            while (!Interface.Instance.AdLoaded && (!Interface.Instance.AdError && _waitCounter > 0))
            {
                _waitCounter -= Time.deltaTime;
                yield return null;
            }
        }

        // A wait that ran out of time counts as a timeout even when no ad was waited on.
        if (_waitCounter <= 0)
            _timeOutCounter++;

        Application.LoadLevel(Application.loadedLevel);
    }

    /// <summary>
    /// Finds the first range whose (min, max] holds data and names its bucket. A value outside
    /// every range gives the error suffix.
    /// </summary>
    private string RangeName(DataRangeGrouping group)
    {
        for (int i = 0; i < group.MinMax.Count; i++)
        {
            if (group.data > group.MinMax[i][0] && group.data <= group.MinMax[i][1])
                return RangeXtoY(group.data, group.Range[i]);
        }
        return "_error_not_classifiable_in_dataRangeGroupings";
        
    }

    /// <summary>
    /// Rounds toCheck up to the next multiple of range and names the bucket ending there. For 37
    /// with stride 5 it reaches 40 and returns "_range_35-40". For 0 with stride 2 it returns
    /// "_range_0-2". A stride of 1 or less names the exact value, e.g. "_range_5".
    /// </summary>
    private string RangeXtoY(int toCheck, int range)
    {
        if (range <= 1)
            return ("_range_" + toCheck.ToString());

        for (int i = 0; i < range; i++)
        {
            int modChk = (toCheck + i) % range;
            if (modChk == 0)
            {
                return (toCheck + i > 0 ?
                    ("_range_" + (toCheck + i - range).ToString() + "-" + (toCheck + i).ToString()) :
                    ("_range_" + (toCheck + i).ToString() + "-" + (toCheck + i + range).ToString()));
            }

        }
        //should never hit here but the compiler demands a return
        return "_error_not_in_range";
    }
}
