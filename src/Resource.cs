/// <summary>
/// Lists the resource kinds: fuel, food, crew and missiles.
/// </summary>
public enum Resource
{
    FUEL,
    FOOD,
    CREW,
    MISSILES,
}
