/*
 * A station screen with no behaviour beyond StationScreen's open and close.
 */
using UnityEngine;

public class CommandScreen : StationScreen {

}
