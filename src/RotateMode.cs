/// <summary>
/// Rotationsmodus der Icons (IconController).
/// </summary>
public enum RotateMode
{
	LeftRightRotate,
	NoRotate
}
