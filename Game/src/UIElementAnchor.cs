/*
 * Pins this object to one screen edge and adapts its first child to screens whose visible world
 * size differs from a 1136x640 reference. On Start it measures the camera's visible width and
 * height in world units and divides each by the reference size to get a ratio. It can then scale
 * the child by the width ratio and moves this object onto the chosen edge. After that it either
 * scales the child's stored offset by the matching ratio or pushes the child inward by half its
 * mesh size, so the child sits inside the edge.
 */
using UnityEngine;

public class UIElementAnchor : MonoBehaviour
{
    /// <summary>
    /// Reference layout values. Pixels equal units times BASE_PIXELS_PER_UNIT: 23.0714 × 49.23845 ≈
    /// 1136 and 12.99798 × 49.23845 ≈ 640. Only the two unit constants are used in this class.
    /// </summary>
    public const float BASE_SCREEN_WIDTH			    = 1136;
	public const float BASE_SCREEN_HEIGHT 				= 640; 
	public const float BASE_SCREEN_WIDTH_UNITS 			= 23.0714f; 
	public const float BASE_SCREEN_HEIGHT_UNITS 	    = 12.99798f;
	public const float BASE_PIXELS_PER_UNIT				= 49.23845f;
	
    //PRIVATE
	[SerializeField] AnchorPosition _anchorPosition;
	[SerializeField] bool _scale;
	[SerializeField] bool _offset;
    /// <summary>
    /// These hold visible world size divided by reference size. They are 0 until Start runs
    /// GetScreenInUnits.
    /// </summary>
    private   float _widthUnitConversion;
    private   float _heightUnitConversion;
    
    Camera _mainCam;
    Transform _childTransform;
    Mesh _childMesh;
    
    
	/// <summary>
	/// Read-only, and 0 if read before Start.
	/// </summary>
	public float WidthUnitConversion
	{
		get{return _widthUnitConversion;}
	}
	
	public float HeightUnitConversion
	{
		get{return _heightUnitConversion;}
	}
	
    // Use this for initialization
    void Start()
    {
		_mainCam = Camera.main;
        GetScreenInUnits();

        // Requires at least one child. Child 0 is the element that gets scaled and positioned.
        _childTransform = transform.GetChild(0).transform;
        
        // Without a MeshFilter, _childMesh stays null and the edge-inset branches below leave the
        // child where it is.
        if (_childTransform.GetComponent<MeshFilter>() != null)
            _childMesh = _childTransform.GetComponent<MeshFilter>().mesh;
        
        if (_scale){
            // Uses the width ratio on both x and y to keep the child's proportions. With a visible
            // width of 30 units the ratio is about 1.30, so a 2x1 child becomes about 2.6x1.3.
            float scaleAmount = _widthUnitConversion; 
            _childTransform.localScale = new Vector3(_childTransform.localScale.x * scaleAmount, _childTransform.localScale.y * scaleAmount, _childTransform.localScale.z);
        }
		
		// anchored objects should share the exact location of the camera
		// offset adjusts the child
		switch (_anchorPosition)
		{
			case AnchorPosition.Right:
				// Viewport x = 1 is the right edge. Only x changes; y and z keep their current
				// values.
				transform.position = new Vector3(Camera.main.ViewportToWorldPoint(new Vector3(1f,0,0)).x, transform.position.y, transform.position.z);
				if (_offset){
					// The child's existing local x is treated as a design-time offset and
					// stretched by the width ratio.
					_childTransform.localPosition = new Vector3(_childTransform.localPosition.x * _widthUnitConversion, _childTransform.localPosition.y, _childTransform.localPosition.z);
				}else{
					if (_childMesh != null){
                        // Replaces the child's local x with minus half its scaled mesh width. The
                        // child's center sits that far left of the edge, so its right side touches
                        // the edge.
                        _childTransform.localPosition = new Vector3(-_childMesh.bounds.size.x / 2 * _childTransform.localScale.x, _childTransform.localPosition.y, _childTransform.localPosition.z);
					}
				}
				break;
			case AnchorPosition.Left:
				transform.position = new Vector3(Camera.main.ViewportToWorldPoint(new Vector3(0f,0f,0)).x, transform.position.y, transform.position.z);
				if (_offset){
					_childTransform.localPosition = new Vector3(_childTransform.localPosition.x * _widthUnitConversion, _childTransform.localPosition.y, _childTransform.localPosition.z);
				}else{
					if (_childMesh != null){
                        // Positive half-width puts the child's left side on the left edge.
                        _childTransform.localPosition = new Vector3((_childMesh.bounds.size.x / 2) * _childTransform.localScale.x, _childTransform.localPosition.y, _childTransform.localPosition.z);
					}
				}
				break;
            case AnchorPosition.Top:
                transform.position = new Vector3(transform.position.x, Camera.main.ViewportToWorldPoint(new Vector3(0, 1f, 0)).y, transform.position.z);
                if (_offset)
                {
                    _childTransform.localPosition = new Vector3(_childTransform.localPosition.x, _childTransform.localPosition.y * _heightUnitConversion, _childTransform.localPosition.z);
                } else {
                    if (_childMesh != null)
                    {
                        // Negative half-height puts the child's top on the top edge.
                        _childTransform.localPosition = new Vector3(_childTransform.localPosition.x, -(_childMesh.bounds.size.y / 2) * _childTransform.localScale.y, _childTransform.localPosition.z);
                    }
                } 
            break;
            case AnchorPosition.Bottom:
                transform.position = new Vector3(transform.position.x, Camera.main.ViewportToWorldPoint(new Vector3(0f, 0f, 0)).y, transform.position.z);
                if (_offset)
                {
                    _childTransform.localPosition = new Vector3(_childTransform.localPosition.x, _childTransform.localPosition.y * _heightUnitConversion, _childTransform.localPosition.z);
                } else {
                    if (_childMesh != null)
                    {
                        // Positive half-height puts the child's bottom on the bottom edge.
                        _childTransform.localPosition = new Vector3(_childTransform.localPosition.x, (_childMesh.bounds.size.y / 2) * _childTransform.localScale.y, _childTransform.localPosition.z);
                    }
                } 
            break;
		}
    }
    
    void GetScreenInUnits()
    {
        // The visible width is the world x distance between the viewport's two opposite corners. A
        // spread of 25.95 units gives a ratio of about 1.125.
        float xSpread = _mainCam.ViewportToWorldPoint(Vector3.one).x - _mainCam.ViewportToWorldPoint(Vector3.zero).x;
        _widthUnitConversion = xSpread / BASE_SCREEN_WIDTH_UNITS;

        float ySpread = _mainCam.ViewportToWorldPoint(Vector3.one).y - _mainCam.ViewportToWorldPoint(Vector3.zero).y;
     
     	// The height ratio comes the same way, from the world y distance between the same two
     	// corners.
     	_heightUnitConversion = ySpread / BASE_SCREEN_HEIGHT_UNITS;
    }
}
