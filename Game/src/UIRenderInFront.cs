/*
 * On Start, sets each listed renderer's material one queue step above the interface's highest
 * render queue, so they draw in front.
 */
using UnityEngine;

public class UIRenderInFront : MonoBehaviour
{
	[SerializeField]
	private Renderer[] _renderers;
	
	private void Start()
	{
		SetRenderersInFront();
	}

	private void SetRenderersInFront()
	{
		int renderQueue = Interface.Instance.GetHighestRenderQueue();
		foreach(Renderer hudRenderer in _renderers)
		{
			hudRenderer.material.renderQueue = renderQueue + 1;
		}
	}
}
