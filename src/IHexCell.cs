/*
 * Requires a settable hex coordinate on every implementer of this interface.
 */
using UnityEngine;

public interface IHexCell
{
    HexCoordinates Coordinates { get; set; }
}
