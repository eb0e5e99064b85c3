// Stand-in for TextMesh Pro (TMPro): text components that hold their text and style values; no glyphs
// are laid out, so textInfo counts characters only.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material { get; set; }
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        Midline = 4610,
        Justified = 528
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public bool isVisible;
        public Color32 color;
    }

    public struct TMP_LinkInfo
    {
        internal string Id;
        internal string Text;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        public string GetLinkID() => Id;
        public string GetLinkText() => Text;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int linkCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
        public TMP_LinkInfo[] linkInfo = Array.Empty<TMP_LinkInfo>();
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        private TMP_TextInfo _textInfo;

        public virtual string text
        {
            get => m_text;
            set
            {
                m_text = value ?? string.Empty;
                _textInfo = null;
            }
        }

        public TMP_FontAsset font { get; set; }
        public Material fontMaterial { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        /// <summary>Characters of the text without rich-text tags; links come from link tags.</summary>
        public TMP_TextInfo textInfo => _textInfo ??= BuildTextInfo(m_text);

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => _textInfo = null;

        private static TMP_TextInfo BuildTextInfo(string source)
        {
            var characters = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            int i = 0;
            string openLinkId = null;
            int linkStart = 0;
            var linkText = new System.Text.StringBuilder();
            while (i < source.Length)
            {
                // Any tag closed by a '>' is dropped from the characters here, link tags included,
                // whereas TextMesh Pro drops only the rich-text tags it knows and shows other
                // angle-bracket text as characters.
                if (source[i] == '<')
                {
                    int close = source.IndexOf('>', i);
                    if (close > i)
                    {
                        string tag = source.Substring(i + 1, close - i - 1);
                        if (tag.StartsWith("link"))
                        {
                            int eq = tag.IndexOf('=');
                            openLinkId = eq >= 0 ? tag.Substring(eq + 1).Trim('"', '\'') : string.Empty;
                            linkStart = characters.Count;
                            linkText.Clear();
                        }
                        else if (tag == "/link" && openLinkId != null)
                        {
                            links.Add(new TMP_LinkInfo { Id = openLinkId, Text = linkText.ToString(), linkTextfirstCharacterIndex = linkStart, linkTextLength = characters.Count - linkStart });
                            openLinkId = null;
                        }
                        i = close + 1;
                        continue;
                    }
                }
                if (openLinkId != null) linkText.Append(source[i]);
                // Each character gets a fixed white here, whereas TextMesh Pro takes its colour
                // from the component's colour and any color tags.
                characters.Add(new TMP_CharacterInfo { character = source[i], index = i, isVisible = !char.IsWhiteSpace(source[i]), color = new Color32(255, 255, 255, 255) });
                i++;
            }
            // lineCount counts newline-separated pieces only (an empty text gives 1), whereas
            // TextMesh Pro counts laid-out lines, word wrapping included.
            return new TMP_TextInfo
            {
                characterCount = characters.Count, characterInfo = characters.ToArray(), linkInfo = links.ToArray(), linkCount = links.Count,
                lineCount = source.Split('\n').Length
            };
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        /// <summary>No layout here, so no point falls on a link.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string _text = string.Empty;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }

        public string text
        {
            get => _text;
            set
            {
                string next = value ?? string.Empty;
                if (characterLimit > 0 && next.Length > characterLimit) next = next.Substring(0, characterLimit);
                if (_text == next) return;
                _text = next;
                onValueChanged.Invoke(next);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) => this.text = text;
            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int _value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => _value;
            set
            {
                int clamped = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (_value == clamped) return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void AddOptions(List<string> optionTexts)
        {
            foreach (string option in optionTexts) options.Add(new OptionData(option));
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }
    }
}
