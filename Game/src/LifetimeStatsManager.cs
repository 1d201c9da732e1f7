/*
 * Keeps lifetime player counters (jumps, runs, score, gems and deaths by cause) in a shared static
 * LifetimeStats object backed by ObscuredPrefs. The constructor loads every counter from storage.
 * Each property setter writes its counter straight back under a fixed key, so storage is updated
 * on every assignment.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public static class LifetimeStatsManager
{
	/// <summary>
	/// MyStats stays null until something constructs a LifetimeStats, so it must be assigned before
	/// any property is used.
	/// </summary>
	public static LifetimeStats MyStats;

	public class LifetimeStats
	{
				
		/// <summary>
		/// The in-memory values live in ObscuredInt fields. The key strings used in Load must match
		/// those in the setters for values to survive a restart.
		/// </summary>
		private ObscuredInt _totalJumps = 0;	
		private ObscuredInt _totalRuns = 0;	
		private ObscuredInt _totalScore = 0;		
		private ObscuredInt _totalGems = 0;	
		private ObscuredInt _totalDeathSpike = 0;
		private ObscuredInt _totalDeathZombie = 0;
		private ObscuredInt _totalDeathWall = 0;
		private ObscuredInt _totalDeathFall = 0;
		
		public LifetimeStats()
		{	
			Load();
		}

#region Getters/Setters                                                                                                                                                                                                                     

		public int TotalJumps
		{
			get { return _totalJumps; }
			set
			{
				// Only positive values replace the count, so assigning 0 or a negative leaves the
				// old value (12 stays 12), yet the key is still rewritten. Every other setter
				// follows the same rule.
				if (value > 0)
				{
					_totalJumps = value;
				}
				
				ObscuredPrefs.SetInt("TotalJumps", _totalJumps);
			}
		}
		
		public int TotalRuns
		{
			get { return _totalRuns; }
			set
			{
				if (value > 0)
				{
					_totalRuns = value;
				}
				
				ObscuredPrefs.SetInt("TotalRuns", _totalRuns);
			}
		}
		
		public int TotalScore
		{
			get { return _totalScore; }
			set
			{
				if (value > 0)
				{
					_totalScore = value;
				}
				
				ObscuredPrefs.SetInt("TotalScore", _totalScore);
			}
		}
		
		public int TotalGems
		{
			get { return _totalGems; }
			set
			{
				if (value > 0)
				{
					_totalGems = value;
				}
				
				ObscuredPrefs.SetInt("TotalGems", _totalGems);
			}
		}
		
		public int TotalDeathSpike
		{
			get { return _totalDeathSpike; }
			set
			{
				if (value > 0)
				{
					_totalDeathSpike = value;
				}
				
				ObscuredPrefs.SetInt("TotalDeathSpike", _totalDeathSpike);
			}
		}
		
		public int TotalDeathZombie
		{
			get { return _totalDeathZombie; }
			set
			{
				if (value > 0)
				{
					_totalDeathZombie = value;
				}
				
				ObscuredPrefs.SetInt("TotalDeathZombie", _totalDeathZombie);
			}
		}
		
		public int TotalDeathWall
		{
			get { return _totalDeathWall; }
			set
			{
				if (value > 0)
				{
					_totalDeathWall = value;
				}
				
				ObscuredPrefs.SetInt("TotalDeathWall", _totalDeathWall);
			}
		}

		public int TotalDeathFall
		{
			get { return _totalDeathFall; }
			set
			{
				if (value > 0)
				{
					_totalDeathFall = value;
				}
				
				ObscuredPrefs.SetInt("TotalDeathFall", _totalDeathFall);
			}
		}
		#endregion

		/// <summary>
		/// Load overwrites all eight in-memory counters with the stored ones, and it can also be
		/// called later to discard unsaved in-memory values.
		/// </summary>
		public void Load()
		{
			_totalJumps  = ObscuredPrefs.GetInt("TotalJumps");
			_totalRuns  = ObscuredPrefs.GetInt("TotalRuns");
			_totalScore  = ObscuredPrefs.GetInt("TotalScore");
			_totalGems  = ObscuredPrefs.GetInt("TotalGems");
			_totalDeathSpike  = ObscuredPrefs.GetInt("TotalDeathSpike");
			_totalDeathZombie  = ObscuredPrefs.GetInt("TotalDeathZombie");
			_totalDeathWall  = ObscuredPrefs.GetInt("TotalDeathWall");
			_totalDeathFall  = ObscuredPrefs.GetInt("TotalDeathFall");
		}
	}
}
