using UnityEngine;

/// <summary>
/// Planet variant with no behaviour of its own; rotation, star lighting and saving all come from
/// Planet.
/// </summary>
public class IcePlanet : Planet {

}
