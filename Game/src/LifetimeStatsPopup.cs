/*
 * Fills each stat label from the lifetime stats once, on Start, then reports a custom event that
 * the stats menu was opened.
 */
using UnityEngine;

public class LifetimeStatsPopup : UIPopup {

    [SerializeField] UILabel _txtTotalScore;
	[SerializeField] UILabel _txtTotalGoats;
	[SerializeField] UILabel _txtTotalGems;
	[SerializeField] UILabel _txtTotalDeathSpike;
	[SerializeField] UILabel _txtTotalDeathZombies;
	[SerializeField] UILabel _txtTotalDeathWall;
	[SerializeField] UILabel _txtTotalDeathFall;
        
	void Start () {
        // The format "#,0" adds group separators and drops decimals, so 1234567 shows as 1,234,567
        // in a comma-using culture, and zero shows as 0.
        _txtTotalScore.text         = LifetimeStatsManager.MyStats.TotalScore.ToString("#,0");
        _txtTotalGoats.text         = LifetimeStatsManager.MyStats.TotalRuns.ToString("#,0");
        _txtTotalGems.text          = LifetimeStatsManager.MyStats.TotalGems.ToString("#,0");
		_txtTotalDeathSpike.text 	= LifetimeStatsManager.MyStats.TotalDeathSpike.ToString("#,0");
		_txtTotalDeathZombies.text 	= LifetimeStatsManager.MyStats.TotalDeathZombie.ToString("#,0");
		_txtTotalDeathWall.text 	= LifetimeStatsManager.MyStats.TotalDeathWall.ToString("#,0");
		_txtTotalDeathFall.text 	= LifetimeStatsManager.MyStats.TotalDeathFall.ToString("#,0");
		
		UpsightManager.CustomEvent("Opened", "Game", null, "Stats_Menu", null, true);
	}
}
