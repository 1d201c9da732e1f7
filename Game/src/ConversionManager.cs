/*
 * Keeps one persistent instance that, when it wakes, measures the main camera's view width in
 * world units and in pixels. From those two widths it derives pixels per unit and the ratio of the
 * current width to the 21.3-unit base width. Duplicates created in later scenes destroy
 * themselves, so the values are computed only once, from the first instance's camera. Other code
 * reads the results through the read-only properties.
 */
using UnityEngine;

/// <summary>
/// Converter is a singleton
/// designed to give objects the ability to size/position themselves correctly based on the current Screen.width
/// </summary>
public class ConversionManager : MonoBehaviour {

	public const float BASE_SCREEN_WIDTH = 1136;
	public const float BASE_SCREEN_HEIGHT = 640;
	public const float BASE_SCREEN_WIDTH_UNITS = 21.3f;
	public const float BASE_SCREEN_HEIGHT_UNITS = 12f;
	public const float BASE_PIXELS_PER_UNIT = 49.23845f;

	public static ConversionManager Instance;

	private float _widthUnitConversion;
	public float WidthUnitConversion{get{return _widthUnitConversion;}}

	private float _currentScreenWidthUnits;
	public float CurrentScreenWidthUnits{get{return _currentScreenWidthUnits;}}
	
	private float _currentScreenWidthPixels;
	public float CurrentScreenWidthPixels{get{return _currentScreenWidthPixels;}}
	
	private float _pixelsPerUnit;
	public float PixelsPerUnit{get{return _pixelsPerUnit;}}
	
	private Camera _mainCam;

	void Awake()
	{
		if(Instance != null && Instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);//Persist Across Levels
			
			_mainCam = Camera.main;
			GetScreenInUnits();
		}
	}

	private void GetScreenInUnits()
	{
		// Viewport points (0,0,0) and (1,1,1) map to the left and right edges of the view, so the
		// x difference is the visible width in world units.
		_currentScreenWidthUnits = (_mainCam.ViewportToWorldPoint(Vector3.one) - _mainCam.ViewportToWorldPoint(Vector3.zero)).x;
		
		_currentScreenWidthPixels = (Camera.main.ViewportToScreenPoint(Vector3.one) - Camera.main.ViewportToScreenPoint(Vector3.zero)).x;
		
		// Example: 1136 pixels over 21.3 units gives about 53.3 pixels per unit.
		_pixelsPerUnit = _currentScreenWidthPixels / _currentScreenWidthUnits;
		
		// A ratio above 1 means more world is visible horizontally than in the base layout; e.g. a
		// 24-unit view gives about 1.127.
		_widthUnitConversion = _currentScreenWidthUnits / ConversionManager.BASE_SCREEN_WIDTH_UNITS;
	}
}
