/// <summary>
/// How the car is driven: keyboard axes, or the touch pedals.
/// </summary>
public enum ControlMode
{
    simple,
    touch
}
