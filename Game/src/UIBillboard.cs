/*
 * Holds inspector references to two labels and an icon, with an Awake that has no body.
 */
using UnityEngine;

public class UIBillboard : MonoBehaviour
{
	#region Editor Properties

	[SerializeField]
	private GameObject _freeGemsLabel;

	[SerializeField]
	private GameObject _freeGemsIcon;

	[SerializeField]
	private GameObject _moreGameLabel;

	#endregion

	#region Unity Methods

	private void Awake()
	{
	}

	#endregion
}
