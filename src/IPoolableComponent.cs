/// <summary>
/// Declares a single Recommission method for components used with object pooling.
/// </summary>
public interface IPoolableComponent
{
    void Recommission();
}
