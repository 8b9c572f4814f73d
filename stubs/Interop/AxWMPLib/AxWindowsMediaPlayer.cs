// Stand-in for AxWMPLib.AxWindowsMediaPlayer, the ActiveX wrapper of Windows Media Player (a
// renderer that does not exist here; Mono cannot show an AxHost either). A plain control that
// keeps the playlist, the play state, the position (running with the clock while playing) and
// the duration (read by Debian's mediainfo), raises the events that the program handles, and
// draws the current file's name, state and position instead of the picture.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;
        public _WMPOCXEvents_PlayStateChangeEvent(int newState) { this.newState = newState; }
    }

    public class _WMPOCXEvents_MouseDownEvent
    {
        public short nButton; public short nShiftState; public int fX; public int fY;
        public _WMPOCXEvents_MouseDownEvent(short nButton, short nShiftState, int fX, int fY)
        { this.nButton = nButton; this.nShiftState = nShiftState; this.fX = fX; this.fY = fY; }
    }

    public class _WMPOCXEvents_MouseUpEvent
    {
        public short nButton; public short nShiftState; public int fX; public int fY;
        public _WMPOCXEvents_MouseUpEvent(short nButton, short nShiftState, int fX, int fY)
        { this.nButton = nButton; this.nShiftState = nShiftState; this.fX = fX; this.fY = fY; }
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
    public delegate void _WMPOCXEvents_MouseDownEventHandler(object sender, _WMPOCXEvents_MouseDownEvent e);
    public delegate void _WMPOCXEvents_MouseUpEventHandler(object sender, _WMPOCXEvents_MouseUpEvent e);

    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        private readonly PlayerControls controls;
        private readonly Timer clock = new Timer { Interval = 250 };
        private IWMPPlaylist playlist = new Playlist();
        private double position;
        private DateTime playingSince;

        public AxWindowsMediaPlayer()
        {
            controls = new PlayerControls(this);
            BackColor = Color.Black;
            ForeColor = Color.White;
            clock.Tick += (s, e) => { if (Ctlcontrols.currentPosition >= Duration) EndOfMedia(); Invalidate(); };
        }

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_MouseDownEventHandler MouseDownEvent;
        public event _WMPOCXEvents_MouseUpEventHandler MouseUpEvent;

        /// <summary>The ActiveX control's saved state from the form's resources; nothing reads it here.</summary>
        public AxHost.State OcxState { get; set; }
        public string uiMode { get; set; } = "full";
        public WMPPlayState playState { get; private set; } = WMPPlayState.wmppsUndefined;
        public IWMPMedia currentMedia { get; private set; }
        public IWMPControls Ctlcontrols { get { return controls; } }

        public IWMPPlaylist currentPlaylist
        {
            get { return playlist; }
            set { close(); playlist = value ?? new Playlist(); }
        }

        public string URL
        {
            get { return currentMedia == null ? "" : currentMedia.sourceURL; }
            set
            {
                close();
                if (string.IsNullOrEmpty(value)) return;
                playlist = new Playlist();
                playlist.appendItem(newMedia(value));
                controls.play();
            }
        }

        public IWMPPlaylist newPlaylist(string bstrName, string bstrURL)
        {
            var list = new Playlist();
            if (!string.IsNullOrEmpty(bstrURL)) list.appendItem(newMedia(bstrURL));
            return list;
        }

        public IWMPMedia newMedia(string bstrURL)
        {
            return new Media(bstrURL);
        }

        public void close()
        {
            clock.Stop();
            position = 0;
            currentMedia = null;
            SetState(WMPPlayState.wmppsUndefined);
        }

        public void BeginInit() { }
        public void EndInit() { }

        private double Duration { get { return currentMedia == null || currentMedia.duration <= 0 ? double.MaxValue : currentMedia.duration; } }

        private void SetState(WMPPlayState state)
        {
            if (playState == state) return;
            playState = state;
            Invalidate();
            PlayStateChange?.Invoke(this, new _WMPOCXEvents_PlayStateChangeEvent((int)state));
        }

        private void EndOfMedia()
        {
            clock.Stop();
            position = currentMedia.duration;
            SetState(WMPPlayState.wmppsMediaEnded);
            position = 0;
            SetState(WMPPlayState.wmppsStopped);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (currentMedia == null) return;
            string text = currentMedia.name + "\n" + playState.ToString().Substring(5) + "  "
                + TimeSpan.FromSeconds(Math.Floor(controls.currentPosition)).ToString() + " / "
                + TimeSpan.FromSeconds(Math.Floor(currentMedia.duration)).ToString();
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            MouseDownEvent?.Invoke(this, new _WMPOCXEvents_MouseDownEvent(Button(e), Shift(), e.X, e.Y));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            MouseUpEvent?.Invoke(this, new _WMPOCXEvents_MouseUpEvent(Button(e), Shift(), e.X, e.Y));
        }

        private static short Button(MouseEventArgs e)
        {
            return (short)((e.Button == MouseButtons.Left ? 1 : 0) | (e.Button == MouseButtons.Right ? 2 : 0) | (e.Button == MouseButtons.Middle ? 4 : 0));
        }

        private static short Shift()
        {
            Keys keys = ModifierKeys;
            return (short)(((keys & Keys.Shift) != 0 ? 1 : 0) | ((keys & Keys.Control) != 0 ? 2 : 0) | ((keys & Keys.Alt) != 0 ? 4 : 0));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) clock.Dispose();
            base.Dispose(disposing);
        }

        private class PlayerControls : IWMPControls
        {
            private readonly AxWindowsMediaPlayer player;
            public PlayerControls(AxWindowsMediaPlayer player) { this.player = player; }

            public double currentPosition
            {
                get
                {
                    if (player.playState != WMPPlayState.wmppsPlaying) return player.position;
                    return Math.Min(player.position + (DateTime.Now - player.playingSince).TotalSeconds, player.Duration);
                }
                set
                {
                    player.position = Math.Max(0, value);
                    player.playingSince = DateTime.Now;
                    player.Invalidate();
                }
            }

            public void play()
            {
                if (player.currentMedia == null || !((Playlist)player.playlist).Items.Contains(player.currentMedia))
                {
                    if (player.playlist.count == 0) return;
                    player.currentMedia = player.playlist.get_Item(0);
                    player.position = 0;
                }
                player.playingSince = DateTime.Now;
                player.clock.Start();
                player.SetState(WMPPlayState.wmppsPlaying);
            }

            public void pause()
            {
                if (player.playState != WMPPlayState.wmppsPlaying) return;
                player.position = currentPosition;
                player.clock.Stop();
                player.SetState(WMPPlayState.wmppsPaused);
            }

            public void stop()
            {
                if (player.currentMedia == null) return;
                player.clock.Stop();
                player.position = 0;
                player.SetState(WMPPlayState.wmppsStopped);
            }
        }

        private class Playlist : IWMPPlaylist
        {
            public readonly List<IWMPMedia> Items = new List<IWMPMedia>();
            public int count { get { return Items.Count; } }
            public IWMPMedia get_Item(int lIndex) { return Items[lIndex]; }
            public void appendItem(IWMPMedia pIWMPMedia) { Items.Add(pIWMPMedia); }
            public void clear() { Items.Clear(); }
        }

        private class Media : IWMPMedia
        {
            public Media(string url)
            {
                sourceURL = url;
                name = Path.GetFileNameWithoutExtension(url);
                duration = ReadDuration(url);
            }

            public string sourceURL { get; private set; }
            public string name { get; private set; }
            public double duration { get; private set; }

            // The length in seconds as mediainfo reports it (milliseconds); 0 when it cannot tell.
            private static double ReadDuration(string file)
            {
                try
                {
                    var info = new ProcessStartInfo("mediainfo", "--Inform=General;%Duration% \"" + file + "\"")
                    { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                    using (Process process = Process.Start(info))
                    {
                        string output = process.StandardOutput.ReadToEnd().Trim();
                        process.WaitForExit();
                        double ms;
                        return double.TryParse(output, NumberStyles.Float, CultureInfo.InvariantCulture, out ms) ? ms / 1000d : 0d;
                    }
                }
                catch (Exception)
                {
                    return 0d;
                }
            }
        }
    }
}
