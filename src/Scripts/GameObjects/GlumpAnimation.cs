/// <summary>
/// The glump's animations; GlumpView plays each by its lower-case name.
/// </summary>
public enum GlumpAnimation
{
    IDLE
}
