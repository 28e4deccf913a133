// Stand-in for the Windows Media Player COM interop (Interop.WMPLib): the interfaces the player host hands out; nothing is played.
namespace WMPLib
{
    public enum WMPPlayState { wmppsUndefined, wmppsStopped, wmppsPaused, wmppsPlaying }

    public interface IWMPMedia { string sourceURL { get; } }

    public interface IWMPPlaylist { void appendItem(IWMPMedia pIWMPMedia); }

    public interface IWMPPlaylistCollection
    {
        IWMPPlaylist newPlaylist(string bstrName);
        void remove(IWMPPlaylist pItem);
    }

    public interface IWMPSettings
    {
        int volume { get; set; }
        bool autoStart { get; set; }
        void setMode(string bstrMode, bool varfMode);
    }

    public interface IWMPControls
    {
        void stop();
        void pause();
    }
}
