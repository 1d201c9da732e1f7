/*
 * Fills a friends leaderboard of picture slots with name and score text, and switches to another
 * leaderboard on click. Awake takes each picture's first child as its name label and its second
 * child as its score label. RefreshFrenemies fills the slots in list order. ClickEvent plays a
 * click, enables the other board and hides this one.
 */
using UnityEngine;
using System.Collections.Generic;

public class SocialLeaderboard : UIButtonBase
{
	[SerializeField]
	private AudioClip _click;    

	[SerializeField]
	private Color _userNameColor;

	[SerializeField]
	private GameObject _enableThisLeaderboard;

	[SerializeField]
	private GameObject _nameScorePrefab;
	[SerializeField]
	private GameObject[] _picture;
	private GameObject[] _name;
	private GameObject[] _score;
	
	private List<Frenemy> _frenemies = new List<Frenemy>();
	public List<Frenemy> Frenemies
	{
		get { return _frenemies; }
		set { _frenemies = value; }
	}

	public virtual void Awake()
	{
		// Each _picture entry needs at least two children: index 0 is the name label and index 1
		// the score label.
		_name = new GameObject[_picture.Length];
		_score = new GameObject[_picture.Length];

		for (int i = 0; i < _picture.Length; i++)
		{
			_name[i] = _picture[i].transform.GetChild(0).gameObject;
			_score[i] = _picture[i].transform.GetChild(1).gameObject;
		}
	}

	public virtual void RefreshFrenemies(List<Frenemy> frenemies)
	{
        // Entry i goes to slot i, so the list must be no longer than _picture; with a shorter
        // list, the remaining slots keep their earlier contents.
        for (int i = 0; i < frenemies.Count; i++)
        {
	        // With no picture, the slot keeps whatever texture it had before.
	        if(frenemies[i].profilePic != null)
            {
                _picture[i].GetComponent<Renderer>().material.mainTexture = frenemies[i].profilePic;
            }
	        _name[i].GetComponent<tk2dTextMesh>().text = frenemies[i].name;
	        if (frenemies[i].isPlayer)
	        {
	            _name[i].GetComponent<tk2dTextMesh>().color = _userNameColor;
	        }
	        else
	        {
	            _name[i].GetComponent<tk2dTextMesh>().color = Color.white;
	        }
	        // tk2dTextMesh applies text and color changes only on Commit, so each label is
	        // committed after editing.
	        _name[i].GetComponent<tk2dTextMesh>().Commit();
	        _score[i].GetComponent<tk2dTextMesh>().text = frenemies[i].highScore.ToString();
	        _score[i].GetComponent<tk2dTextMesh>().Commit();
        }
	}

    public override void ClickEvent()
    {
        SoundManager.Instance.Play(_click);

        if (_enableThisLeaderboard != null)
        {
            _enableThisLeaderboard.SetActive(true);
            gameObject.SetActive(false);
        }
        else
        {
            Debug.LogError("Other leaderboard not assigned");
        }
    }
}
