// Stand-in for the Windows Media Player ActiveX host (AxInterop.WMPLib): a playlist/state model; no media is played or drawn.
using System.Collections.Generic;
using System.Linq;
using WMPLib;

namespace AxWMPLib
{
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;
        public _WMPOCXEvents_PlayStateChangeEvent(int newState) { this.newState = newState; }
    }

    public class AxWindowsMediaPlayer : System.Windows.Forms.Control, IWMPControls, IWMPPlaylistCollection
    {
        readonly List<IWMPPlaylist> playlists = new List<IWMPPlaylist>();

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public string uiMode { get; set; } = "full";
        public bool enableContextMenu { get; set; } = true;
        public IWMPSettings settings { get; } = new Settings();
        public IWMPControls Ctlcontrols => this;
        public IWMPPlaylistCollection playlistCollection => this;
        public IWMPPlaylist currentPlaylist { get; set; }
        public IWMPMedia currentMedia => (currentPlaylist as Playlist)?.Items.FirstOrDefault();
        public WMPPlayState playState { get; private set; }

        public IWMPMedia newMedia(string bstrURL) => new Media { sourceURL = bstrURL };

        IWMPPlaylist IWMPPlaylistCollection.newPlaylist(string bstrName)
        {
            var playlist = new Playlist();
            playlists.Add(playlist);
            return playlist;
        }

        void IWMPPlaylistCollection.remove(IWMPPlaylist pItem) => playlists.Remove(pItem);

        void IWMPControls.stop() => SetState(WMPPlayState.wmppsStopped);

        void IWMPControls.pause()
        {
            if (playState == WMPPlayState.wmppsPlaying) { SetState(WMPPlayState.wmppsPaused); }
        }

        void SetState(WMPPlayState state)
        {
            if (playState == state) { return; }
            playState = state;
            PlayStateChange?.Invoke(this, new _WMPOCXEvents_PlayStateChangeEvent((int)state));
        }

        class Media : IWMPMedia { public string sourceURL { get; set; } }

        class Playlist : IWMPPlaylist
        {
            public readonly List<IWMPMedia> Items = new List<IWMPMedia>();
            public void appendItem(IWMPMedia pIWMPMedia) => Items.Add(pIWMPMedia);
        }

        class Settings : IWMPSettings
        {
            public int volume { get; set; } = 50;
            public bool autoStart { get; set; } = true;
            // Nothing is played, so play modes such as "loop" have no effect.
            public void setMode(string bstrMode, bool varfMode) { }
        }
    }
}
