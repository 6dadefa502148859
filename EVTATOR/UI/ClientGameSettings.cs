/*
 * Keeps the player's audio, effect and graphics settings in static state backed by PlayerPrefs
 * keys under "evtator.settings.". EnsureLoaded reads the values the first time any of them is
 * accessed. Each setter clamps, stores and applies its value at once, but the values reach disk
 * only when Save is called. Initialize attaches the mixer and post-processing volume and applies
 * everything; before that, volume and bloom changes are stored but not applied.
 */
using UnityEngine;

namespace EVTATOR.UI
{
    public static class ClientGameSettings
    {
        const string Prefix = "evtator.settings.";
        /// <summary>
        /// These arrays line up with Volumes by index: 0 is MasterVolume and "master", through 3
        /// for UI. Any index passed to GetVolume or SetVolume must be 0..3, or the array access
        /// throws.
        /// </summary>
        static readonly string[] VolumeParameters = { "MasterVolume", "MusicVolume", "SfxVolume", "UiVolume" };
        static readonly string[] VolumeKeys = { "master", "music", "sfx", "ui" };
        static readonly float[] Volumes = new float[4];

        static UnityEngine.Audio.AudioMixer mixer;
        static float authoredBloomIntensity = .4f;
        static UnityEngine.Rendering.Universal.Bloom bloomEffect;
        static bool loaded;
        static float shake, bloom;
        static int windowMode, width, height, frameLimit;
        static bool vsync;

        public static float Shake { get { EnsureLoaded(); return shake; } }
        public static float Bloom { get { EnsureLoaded(); return bloom; } }
        public static int WindowMode { get { EnsureLoaded(); return windowMode; } }
        public static int Width { get { EnsureLoaded(); return width; } }
        public static int Height { get { EnsureLoaded(); return height; } }
        public static bool VSync { get { EnsureLoaded(); return vsync; } }
        public static int FrameLimit { get { EnsureLoaded(); return frameLimit; } }

        // Static state can survive across editor Play Mode sessions, so a stopped
        // session would otherwise keep a destroyed mixer and bloom component.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetRuntime()
        {
            mixer = null;
            bloomEffect = null;
            loaded = false;
        }

        public static void Initialize(UnityEngine.Audio.AudioMixer audioMixer, UnityEngine.Rendering.Volume volume)
        {
            mixer = audioMixer;
            bloomEffect = null;
            // The authored intensity comes from sharedProfile, while bloomEffect comes from
            // volume.profile, which is the one overridden. Bloom therefore scales from the
            // designed value, not from an earlier override.
            if (volume != null && volume.sharedProfile != null
                && volume.sharedProfile.TryGet(out UnityEngine.Rendering.Universal.Bloom authored))
                authoredBloomIntensity = authored.intensity.value;
            if (volume != null) volume.profile.TryGet(out bloomEffect);
            EnsureLoaded();
            ApplyAll();
        }

        public static float GetVolume(int index) { EnsureLoaded(); return Volumes[index]; }

        public static void SetVolume(int index, float value)
        {
            EnsureLoaded();
            Volumes[index] = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(Prefix + VolumeKeys[index], Volumes[index]);
            ApplyVolume(index);
        }

        public static void SetEffects(float shakeStrength, float bloomStrength)
        {
            EnsureLoaded(); shake = Mathf.Clamp01(shakeStrength); bloom = Mathf.Clamp01(bloomStrength);
            PlayerPrefs.SetFloat(Prefix + "shake", shake);
            PlayerPrefs.SetFloat(Prefix + "bloom", bloom);
            ApplyEffects();
        }

        public static void SetGraphics(int mode, int resolutionWidth, int resolutionHeight, bool verticalSync, int targetFrameRate)
        {
            EnsureLoaded();
            windowMode = Mathf.Clamp(mode, 0, 2);
            width = Mathf.Max(640, resolutionWidth);
            height = Mathf.Max(480, resolutionHeight);
            vsync = verticalSync;
            // A limit of 0 means unlimited; other values are clamped, so 10 becomes 30 and 500
            // becomes 240.
            frameLimit = targetFrameRate == 0 ? 0 : Mathf.Clamp(targetFrameRate, 30, 240);
            PlayerPrefs.SetInt(Prefix + "window-mode", windowMode);
            PlayerPrefs.SetInt(Prefix + "width", width);
            PlayerPrefs.SetInt(Prefix + "height", height);
            PlayerPrefs.SetInt(Prefix + "vsync", vsync ? 1 : 0);
            PlayerPrefs.SetInt(Prefix + "frame-limit", frameLimit);
            ApplyGraphics();
        }

        public static void Save() => PlayerPrefs.Save();

        public static void ResetAudio() { for (var i = 0; i < Volumes.Length; i++) SetVolume(i, 1f); }
        public static void ResetEffects() => SetEffects(1f, 1f);

        public static void ResetGraphics() => SetGraphics(1, Screen.currentResolution.width, Screen.currentResolution.height, true, 0);

        static void EnsureLoaded()
        {
            // The loaded values are clamped to the same ranges the setters use, except
            // frame-limit, which is read as stored.
            if (loaded) return; loaded = true;
            for (var i = 0; i < Volumes.Length; i++)
                Volumes[i] = Mathf.Clamp01(PlayerPrefs.GetFloat(Prefix + VolumeKeys[i], 1f));
            shake = Mathf.Clamp01(PlayerPrefs.GetFloat(Prefix + "shake", 1f));
            bloom = Mathf.Clamp01(PlayerPrefs.GetFloat(Prefix + "bloom", 1f));
            // With no saved mode, the current screen mode maps to 0 for windowed, 2 for exclusive
            // full screen and 1 for anything else.
            var defaultMode = Screen.fullScreenMode == FullScreenMode.Windowed ? 0
                : Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen ? 2 : 1;
            windowMode = Mathf.Clamp(PlayerPrefs.GetInt(Prefix + "window-mode", defaultMode), 0, 2);
            width = Mathf.Max(640, PlayerPrefs.GetInt(Prefix + "width", Screen.width));
            height = Mathf.Max(480, PlayerPrefs.GetInt(Prefix + "height", Screen.height));
            // Match Unity's current default until the player has explicitly saved
            // a choice.
            vsync = PlayerPrefs.GetInt(Prefix + "vsync", QualitySettings.vSyncCount > 0 ? 1 : 0) != 0;
            frameLimit = PlayerPrefs.GetInt(Prefix + "frame-limit", 0);
        }

        static void ApplyAll() { for (var i = 0; i < Volumes.Length; i++) ApplyVolume(i); ApplyGraphics(); ApplyEffects(); }

        static void ApplyVolume(int index)
        {
            if (mixer == null) return;
            // Turns linear volume into decibels. The 0.0001 floor makes silence -80 dB instead of
            // the log of zero; 0.5 gives about -6 dB and 1 gives 0 dB.
            var decibels = 20f * Mathf.Log10(Mathf.Max(.0001f, Volumes[index]));
            mixer.SetFloat(VolumeParameters[index], decibels);
        }

        static void ApplyGraphics()
        {
            QualitySettings.vSyncCount = vsync ? 1 : 0;
            // VSync or a limit of 0 sets the target to -1, the platform default, so the frame
            // limit only takes effect with VSync off. Window mode and resolution are not changed
            // in the editor.
            Application.targetFrameRate = vsync || frameLimit == 0 ? -1 : frameLimit;
            if (Application.isEditor) return;
            var fullscreen = windowMode == 0 ? FullScreenMode.Windowed
                : windowMode == 2 ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.FullScreenWindow;
            Screen.SetResolution(width, height, fullscreen);
        }

        static void ApplyEffects()
        {
            CameraFollow2D.Current?.SetImpulseStrength(shake);
            if (bloomEffect == null) return;
            // Bloom strength multiplies the authored intensity, for example 0.4 × 0.5 = 0.2, and a
            // strength of 0 turns the component off.
            if (authoredBloomIntensity <= 0f) authoredBloomIntensity = bloomEffect.intensity.value;
            bloomEffect.intensity.Override(authoredBloomIntensity * bloom);
            bloomEffect.active = bloom > 0f;
        }

    }
}
