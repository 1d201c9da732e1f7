/*
 * Shows or hides three share buttons from public flags and widens an anchored widget to fit the
 * visible ones. Reorganize must be called after the flags change; the width is the padding plus
 * one grid cell for each button shown.
 */
using UnityEngine;

public class BragBoard : MonoBehaviour
{
	#region Editor Properties

	[SerializeField]
	private int _padding = 100;

	[SerializeField]
	private UIGrid _grid;

	[SerializeField]
	private GameObject _twitter;

	[SerializeField]
	private GameObject _everyPlay;

	[SerializeField]
	private GameObject _flag;

	[SerializeField]
	private UIWidget _anchor;

	#endregion

	#region Public Properties

	public bool UseTwitter = true;
	public bool UseEveryPlay;
	public bool UseFlag;

	public GameObject TwitterButton
	{
		get
		{
			return _twitter;
		}
	}
	
	#endregion

	#region Class Methods

	public void Reorganize()
	{
		int containedObjectCount = 0;
		_twitter.SetActive(UseTwitter);
		_everyPlay.SetActive(UseEveryPlay);
		_flag.SetActive(UseFlag);
		
		if (UseTwitter)
		{
			containedObjectCount++;
		}

		if (UseEveryPlay)
		{
			containedObjectCount++;
		}

		if (UseFlag)
		{
			containedObjectCount++;
		}

		// For example, padding 100, a cellWidth of 80 and two flags on give 100 + 80 * 2 = 260.
		// With no flags on, only the padding remains.
		int width = _padding + ((int)_grid.cellWidth * containedObjectCount);
		_anchor.rightAnchor.absolute = _anchor.leftAnchor.absolute + width;
	}
	#endregion
}
