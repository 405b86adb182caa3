/*
 * Enumerates three camera modes, with Freeze as the default zero value.
 */
namespace mGameSystem.mCamera
{
    public enum CameraState
    {
        Freeze,
        FollowTarget,
        FollowForeSee
    }

}
