// Stands in for UnityEngine.Video.VideoPlayer: a component that is only switched on and off; no video is decoded.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
    }
}
