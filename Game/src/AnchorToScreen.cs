/*
 * Keeps an object at a fixed spot in an orthographic camera's view, given as a fraction of the
 * view plus a world offset, and can resize children to fit the view width. Start picks the camera,
 * computes the width factor, scales once, then places the object once or leaves placement to
 * LateUpdate each frame. Only x and y change; z is kept.
 */
using UnityEngine;

[System.Serializable]
public class ScreenPoint {
	public float OffsetX;
	public float OffsetY;
	public float PercentX = 0.5f;
	public float PercentY = 0.5f;
	
	public Vector2 Position (Camera camera){
		Vector3 center = camera.transform.position;
		float unitsInHalfVertical = camera.orthographicSize;
		float unitsInHalfHorizontal = unitsInHalfVertical * camera.aspect;
		
		// Mathf.Lerp clamps the percent to 0..1. For example, size 5 and aspect 2 give a
		// half-width of 10, so PercentX 1 maps to 10 plus OffsetX from the camera's x.
		float posX = Mathf.Lerp(-unitsInHalfHorizontal, unitsInHalfHorizontal, PercentX) + OffsetX;
		float posY = Mathf.Lerp(-unitsInHalfVertical, unitsInHalfVertical, PercentY)  + OffsetY;
		
		return new Vector2(posX+center.x, posY+center.y);
	}
}

public class AnchorToScreen : MonoBehaviour {
	[SerializeField] private ScreenPoint _anchor = new ScreenPoint();
	[SerializeField] private Camera _camera;
	[SerializeField] private bool _scale = true;
	[SerializeField] private bool _useLateUpdate = true;

	private float _widthUnitConversion;
	[SerializeField] private Transform[] _scaleThese;
	private Transform _childTransform;
	
	
	
	private void Start () {
		if(_camera == null)
			_camera = Camera.main;
		
		GetScreenInUnits();
		
		//need to scale the child first
		if(_scale) {
			float xyScale = _widthUnitConversion;
			
			// With no listed transforms, the first child is scaled, so the object needs at least
			// one child.
			if(_scaleThese.Length == 0) {
				_childTransform = transform.GetChild(0);
				Vector3 newScale = _childTransform.localScale;
				_childTransform.localScale = new Vector3(newScale.x * xyScale, newScale.y * xyScale, newScale.z);
			}else {
				for(int i = 0; i < _scaleThese.Length; i++) {
					Vector3 newScale = _scaleThese[i].localScale;
					_scaleThese[i].localScale = new Vector3(newScale.x * xyScale, newScale.y * xyScale, newScale.z);
				}
			}
		}	
		
		
		if(!_useLateUpdate) {
			Vector2 anchorPos = _anchor.Position(_camera);
			Vector3 pos = transform.position;
			pos.x = anchorPos.x;
			pos.y = anchorPos.y;
			transform.position = pos;	
		}
	}
	
	
	public void LateUpdate () {
		if(_useLateUpdate) {
			Vector2 anchorPos = _anchor.Position(_camera);
			Vector3 pos = transform.position;
			pos.x = anchorPos.x;
			pos.y = anchorPos.y;
			transform.position = pos;	
		}
	}
	
	
	
	private void GetScreenInUnits() {
		// Viewport x from 0 to 1 spans the view, so this is the visible world width; dividing by
		// the constant gives a factor of 1 when the two are equal.
		float unitSizeOld = _camera.ViewportToWorldPoint(Vector3.one).x - _camera.ViewportToWorldPoint(Vector3.zero).x;
		_widthUnitConversion = unitSizeOld / 23.0714f;
	}
}
