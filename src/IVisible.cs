/// <summary>
/// Exposes a visibility amount and whether the object is still alive.
/// </summary>
public interface IVisible
{
    float Visibility { get; }
    bool IsAlive { get; }
}
