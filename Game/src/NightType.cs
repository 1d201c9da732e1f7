/// <summary>
/// An obstacle's night form (NA: a day obstacle, or one not yet decided); a pair of floor spikes becomes one
/// double model, drawn by its right half.
/// </summary>
public enum NightType
{
	NA,
	Single,
	DoubleRight,
	DoubleLeft
}
