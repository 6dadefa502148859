// Part of the Unity stand-in: TMPro text components keep their values; no glyph mesh is generated (see README, stubs/).
using System;
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center = 514
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextOverflowModes
    {
        Overflow = 0
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public static class TMP_Settings
    {
        /// <summary>The project's default font asset; no font assets ship, so there is none.</summary>
        public static TMP_FontAsset defaultFontAsset => null;
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
    }

    /// <summary>The generated text layout handed to OnPreRenderText (none is generated without rendering).</summary>
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
        public TMP_MeshInfo[] meshInfo = Array.Empty<TMP_MeshInfo>();
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class TMP_Text : Behaviour
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Raised before the text mesh is drawn; nothing is drawn here.</summary>
        public event Action<TMP_TextInfo> OnPreRenderText;
    }

    public sealed class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}
