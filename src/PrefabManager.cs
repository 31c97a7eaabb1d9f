/*
 * Static front for the PrefabFactory on this object, handing out instances by prefab name or by
 * prefab reference and repooling all of them on Reset.
 */
using UnityEngine;

public class PrefabManager : Manager<PrefabManager>
{
  public static PrefabFactory Factory {
    get {
      // Looked up lazily, so Factory works even if Init has not run yet.
      if (Instance.prefabFactory == null) {
        Instance.prefabFactory = Instance.GetComponent<PrefabFactory> ();
      }
      return Instance.prefabFactory;
    }
  }

  private PrefabFactory prefabFactory;

  public static GameObject GetInstance (string prefabName)
  {
    return Factory.GetInstance (prefabName);
  }

  public static GameObject GetInstance (GameObject prefab)
  {
    // Reads the field directly, unlike the name overload, so Init or Factory must have set it
    // first. The new object is parented under the game manager's transitories.
    GameObject newObject = Instance.prefabFactory.GetInstance (prefab);
    newObject.transform.parent = GameManager.Instance.transitories;
    return newObject;
  }

  public static void Reset ()
  {
    Factory.RepoolAll ();
  }

  public override void Init ()
  {
    Instance.prefabFactory = GetComponent<PrefabFactory> ();
  }
}
