/*
 * Yaws a chosen transform about the Y axis, either to face a direction measured from world +X or
 * to a given angle.
 */
using UnityEngine;

public class Rotater : MonoBehaviour
{
    public Transform rotater;
    public void DoRotate(Vector3 tranDir)
    {
        // Signed angle about +Y from +X: for example (0,0,1) gives -90 and (0,0,-1) gives 90.
        float angle = Vector3.SignedAngle(Vector3.right, tranDir, Vector3.up);
        rotater.localRotation = Quaternion.Euler(0, angle, 0);
    }

    public void DoRotate(float y)
    {
        rotater.localRotation = Quaternion.Euler(0, y, 0);
    }
}
