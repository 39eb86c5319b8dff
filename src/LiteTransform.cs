/*
 * Holds a position and a rotation as plain public fields.
 */
using UnityEngine;

public class LiteTransform
{
    public Vector3 position;
    public Quaternion rotation;
}
