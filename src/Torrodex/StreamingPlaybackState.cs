/*
 * Four states a streaming player can be in: stopped, playing, buffering or paused.
 */
namespace Torrodex
{
    public enum StreamingPlaybackState
    {
        Stopped,
        Playing,
        Buffering,
        Paused
    }
}
