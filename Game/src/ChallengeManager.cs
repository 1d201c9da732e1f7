using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the serializable class that will be stored in the Parse Challenge Data. It's all the information we need to know
/// to reconstruct a fake player and move it through it's run, in sync with music and everything.
/// </summary>
public class GoatChallenge
{
    //the owner of the data
    public string Owner;

    //points this one got.
    public int Score;

    //map seed, for random generation.
    public int Seed;

    //each time the player jumped
    public List<double> Jumps;

    //skin
    public string Skin;

    //level type
    public string Level;

    //powerup used
    public string Powerup;

    //time that powerup activated
    public double PowerupStart;

    //time that powerup would have ended, for record keeping
    public double PowerupEnd;

    //needed for challenge populating so people don't pass by killing dudes.
    public double DeathPosition;

    public DateTime CreatedAt;

    public string ID;

    public string Version;

    /// <summary>
    /// Parses the challenge's JSON; on failure it logs and returns a blank challenge rather than
    /// null, so callers never get null back.
    /// </summary>
    public static GoatChallenge CreateGoatChallengeFromChallenge(ValraNix.Challenge challenge)
    {
        GoatChallenge data = new GoatChallenge();

        try
        {
            // Replaces the blank default, so CreatedAt and ID are only set when parsing succeeds.
            data = LitJson.JsonMapper.ToObject<GoatChallenge>(challenge.Data);
            data.CreatedAt = challenge.CreatedAt.Value;
            data.ID = challenge.ObjectId;
        }
        catch (Exception e)
        {
            Debug.Log("Error converting Parse data to goat challenge. Possible version mismatch.");
            Debug.LogError("Message: " + e.Message);
        }

        return data;
    }
}



//THIS is the class that we're going to use to sync up local data with the server for publishing and munging.
public class GoatPlayerData
{
    //current total unspent money
    public int Currency;
    //timestamps and item types
    public Dictionary<string, int> Unlocks = new Dictionary<string, int>();

    //highest score
    public int HighScore;
}
