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

    public class TMP_SpriteAsset : ScriptableObject
    {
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

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        UpperCase = 16,
        Strikethrough = 64
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis,
        Masking,
        Truncate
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
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float wordSpacing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public int maxVisibleCharacters { get; set; } = 99999;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color outlineColor { get; set; }
        public float outlineWidth { get; set; }
        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }
        public Vector4 margin { get; set; }
        public float preferredWidth => text.Length * fontSize * 0.5f;
        public float preferredHeight => fontSize;

        /// <summary>Characters of the text without rich-text tags; links come from link tags.</summary>
        public TMP_TextInfo textInfo => _textInfo ??= BuildTextInfo(m_text);

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public void SetText(string format, float arg0) => text = format.Replace("{0}", arg0.ToString());
        public void SetText(string format, float arg0, float arg1) => text = format.Replace("{0}", arg0.ToString()).Replace("{1}", arg1.ToString());

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => _textInfo = null;

        public Vector2 GetPreferredValues(string input) => new Vector2((input ?? string.Empty).Length * fontSize * 0.5f, fontSize);

        public virtual void UpdateVertexData()
        {
        }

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
                characters.Add(new TMP_CharacterInfo { character = source[i], index = i, isVisible = !char.IsWhiteSpace(source[i]), color = new Color32(255, 255, 255, 255) });
                i++;
            }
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
        public int sortingOrder { get; set; }
        public Renderer renderer => GetComponent<Renderer>();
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

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string _text = string.Empty;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onSelect { get; set; } = new SubmitEvent();
        public SubmitEvent onDeselect { get; set; } = new SubmitEvent();
        public Graphic placeholder { get; set; }
        public TMP_Text textComponent { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public bool readOnly { get; set; }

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

        public void SetTextWithoutNotify(string input) => _text = input ?? string.Empty;

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField(bool clearSelection = false) => isFocused = false;
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text) => this.text = text;
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int _value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }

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

        public void SetValueWithoutNotify(int input) => _value = input;

        public void AddOptions(List<string> optionTexts)
        {
            foreach (string option in optionTexts) options.Add(new OptionData(option));
        }

        public void AddOptions(List<OptionData> optionList) => options.AddRange(optionList);

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        public void RefreshShownValue()
        {
        }
    }
}
