/// <summary>
/// A component whose state a PersistentObject saves and loads with its own.
/// </summary>
public interface IPersistentComponent
{
    object GetSaveData();
    void LoadFromData(object data);
}
