/*
 * Enumerates two update timings, with LateUpdate as the default zero value.
 */
namespace mGameSystem.mCamera
{
    public enum CameraUpdateMode
    {
        LateUpdate,
        FixedUpdate
    }
}
