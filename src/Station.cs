/*
 * Spins the rigidbody about its up axis, adding a velocity-change torque each frame until angular
 * speed reaches rotationForce. rotationForce is therefore both the target speed and the per-second
 * spin-up rate.
 */
using UnityEngine;

public class Station : MonoBehaviour {

  public PersistentObject orbitted;
  public float rotationForce;

  private Rigidbody _rigid = null;

  private Rigidbody Rigid {
    get {
      if (this._rigid == null) {
        this._rigid = GetComponent<Rigidbody>();
      }
      return this._rigid;
    }
  }

  // Update is called once per frame
  void Update() {
    if (this.Rigid.angularVelocity.magnitude < this.rotationForce) {
      var torque = this.transform.up * this.rotationForce * Time.deltaTime;
      this.Rigid.AddTorque( torque, ForceMode.VelocityChange );
    }
  }
}
