/// <summary>
/// The screen edge a UI element is anchored to.
/// </summary>
public enum AnchorPosition
{
	Left,
	Right,
	Top,
	Bottom
}
