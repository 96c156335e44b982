/// <summary>
/// Mouse button indices as Input.GetMouseButton* expects them.
/// </summary>
public enum MouseButton
{
	LeftMouse = 0,
	RightMouse = 1,
	MiddleMouse = 2
}
