/// <summary>
/// Bit flags choosing which camera controls are locked; combine them with bitwise OR.
/// </summary>
[System.Flags]
public enum CameraLockOptions
{
	None = 0,
	MoveWithKeyboard = (1 << 0),
	MoveWithMouse = (1 << 1),
	Rotate = (1 << 2),
	Zoom = (1 << 3),
}
