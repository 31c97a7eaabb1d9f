/// <summary>
/// Converts an object to and from a save data value of type T.
/// </summary>
public interface ISaveable<T>
{
    void LoadFromData(T data);
    T GetSaveData();
}
