// Stand-in for WMPLib, the COM interop types of Windows Media Player (a renderer that does not
// exist here). Only the types and members that the program calls; AxWMPLib's player implements
// them.
namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsScanForward = 4,
        wmppsScanReverse = 5,
        wmppsBuffering = 6,
        wmppsWaiting = 7,
        wmppsMediaEnded = 8,
        wmppsTransitioning = 9,
        wmppsReady = 10,
        wmppsReconnecting = 11,
        wmppsLast = 12
    }

    public interface IWMPMedia
    {
        string sourceURL { get; }
        string name { get; }
        double duration { get; }
    }

    public interface IWMPPlaylist
    {
        int count { get; }
        IWMPMedia get_Item(int lIndex);
        void appendItem(IWMPMedia pIWMPMedia);
        void clear();
    }

    public interface IWMPControls
    {
        double currentPosition { get; set; }
        void play();
        void pause();
        void stop();
    }
}
