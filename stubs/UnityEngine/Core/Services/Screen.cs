// Stand-in for UnityEngine's Screen, Resolution, FullScreenMode, ScreenOrientation and Cursor,
// written from the game's callers. Size and mode changes take effect at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        /// <summary>
        /// The desktop mode is fixed at 1920 x 1080 at 60 Hz in this stub, unlike Unity, which
        /// reports the display's actual mode.
        /// </summary>
        static Resolution s_desktop = Res(1920, 1080);
        static Resolution[] s_modes = DefaultModes(s_desktop);
        // As on desktop, the size and mode last set are kept in the player's settings and the next start opens with them.
        static int s_width = PlayerPrefs.Get("Screenmanager Resolution Width", 1920), s_height = PlayerPrefs.Get("Screenmanager Resolution Height", 1080), s_refresh = 60;
        static FullScreenMode s_mode = (FullScreenMode)PlayerPrefs.Get("Screenmanager Fullscreen mode", (int)FullScreenMode.FullScreenWindow);
        static bool s_pending;
        static int s_pw, s_ph, s_prefRefresh;
        static FullScreenMode s_pmode;

        public static int width => s_width;
        public static int height => s_height;
        /// <summary>
        /// Always 96 in this stub; Unity reports the display's real DPI, or 0 when it cannot tell.
        /// </summary>
        public static float dpi { get; private set; } = 96f;
        public static bool fullScreen
        {
            get => s_mode != FullScreenMode.Windowed;
            set { BeginChange(); s_pmode = value ? (s_pmode != FullScreenMode.Windowed ? s_pmode : FullScreenMode.FullScreenWindow) : FullScreenMode.Windowed; }
        }
        public static FullScreenMode fullScreenMode { get => s_mode; set { BeginChange(); s_pmode = value; } }

        // In a window, the desktop's mode; in full screen, the display mode in use (the desktop's when the
        // requested size is not one of the display's modes and the picture is scaled instead).
        public static Resolution currentResolution
        {
            get
            {
                if (!fullScreen) return s_desktop;
                foreach (var r in s_modes) if (r.width == s_width && r.height == s_height && r.refreshRate == s_refresh) return r;
                foreach (var r in s_modes) if (r.width == s_width && r.height == s_height) return r;
                return s_desktop;
            }
        }
        /// <summary>
        /// A table of common sizes no larger than the fixed desktop, all at the desktop rate. Unity
        /// lists the modes the display actually supports.
        /// </summary>
        public static Resolution[] resolutions => (Resolution[])s_modes.Clone();

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            BeginChange();
            FullScreenMode m = fullscreen ? (s_pmode != FullScreenMode.Windowed ? s_pmode : FullScreenMode.FullScreenWindow) : FullScreenMode.Windowed;
            SetResolution(width, height, m, preferredRefreshRate);
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            BeginChange();
            s_pw = Math.Max(1, width); s_ph = Math.Max(1, height); s_pmode = fullscreenMode; s_prefRefresh = preferredRefreshRate;
        }

        // Applies the changes asked for during the frame; Input.HostEndFrame calls it at the end of each frame.
        public static void HostEndFrame()
        {
            if (!s_pending) return;
            s_pending = false;
            s_width = s_pw; s_height = s_ph; s_mode = s_pmode;
            PlayerPrefs.Set("Screenmanager Resolution Width", s_width);
            PlayerPrefs.Set("Screenmanager Resolution Height", s_height);
            PlayerPrefs.Set("Screenmanager Fullscreen mode", (int)s_mode);
            s_refresh = s_desktop.refreshRate;
            if (s_mode != FullScreenMode.Windowed)
            {
                var same = s_modes.Where(r => r.width == s_width && r.height == s_height).ToList();
                if (same.Count > 0)
                    s_refresh = (s_prefRefresh > 0 && same.Any(r => r.refreshRate == s_prefRefresh)) ? s_prefRefresh : same.Max(r => r.refreshRate);
            }
        }

        static void BeginChange()
        {
            if (s_pending) return;
            s_pending = true; s_pw = s_width; s_ph = s_height; s_pmode = s_mode; s_prefRefresh = 0;
        }

        static Resolution Res(int w, int h, int hz = 60) => new Resolution { width = w, height = h, refreshRate = hz };

        static Resolution[] DefaultModes(Resolution desktop)
        {
            var sizes = new[] { (640, 480), (800, 600), (1024, 768), (1280, 720), (1280, 800), (1280, 1024), (1366, 768), (1440, 900),
                                (1600, 900), (1680, 1050), (1920, 1080), (1920, 1200), (2560, 1440), (3840, 2160) };
            var list = new List<Resolution>();
            foreach (var (w, h) in sizes) if (w <= desktop.width && h <= desktop.height) list.Add(Res(w, h, desktop.refreshRate));
            if (!list.Any(r => r.width == desktop.width && r.height == desktop.height)) list.Add(desktop);
            return list.OrderBy(r => r.width).ThenBy(r => r.height).ToArray();
        }
    }

    public static class Cursor
    {
        /// <summary>
        /// Only stored in this stub; in Unity, setting it shows or hides the system cursor.
        /// </summary>
        public static bool visible { get; set; } = true;
    }
}
