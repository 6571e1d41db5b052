// Plain stand-in for TextMeshPro (TMPro), written for this port. Nothing is drawn: text and style are kept;
// textInfo lists the <link="id">...</link> tags of the text; for FindIntersectingLink the text is laid out as one
// line across its RectTransform, each visible character taking an equal width.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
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
        Justified = 520
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public class TMP_SpriteAsset : UnityEngine.Object
    {
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string Id;
        internal string Text;

        public string GetLinkID()
        {
            return Id;
        }

        public string GetLinkText()
        {
            return Text;
        }
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int wordCount;
        public int lineCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;

        [SerializeField]
        private float m_fontSize = 36f;

        private TMP_TextInfo _textInfo;
        private string _textInfoFor;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public bool isRightToLeftText { get; set; }
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color outlineColor { get; set; }
        public float outlineWidth { get; set; }
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, float arg0)
        {
            text = Format(sourceText, arg0);
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            text = Format(sourceText, arg0, arg1);
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            text = Format(sourceText, arg0, arg1, arg2);
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText.ToString();
        }

        /// <summary>TextMeshPro's {i} or {i:N} placeholders (N decimals).</summary>
        private static string Format(string source, params float[] args)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < source.Length)
            {
                int close = source.IndexOf('}', i);
                if (source[i] == '{' && close > i)
                {
                    string inner = source.Substring(i + 1, close - i - 1);
                    string[] parts = inner.Split(':');
                    int index;
                    if (int.TryParse(parts[0], out index) && index >= 0 && index < args.Length)
                    {
                        int decimals = 0;
                        if (parts.Length > 1)
                        {
                            int.TryParse(parts[1], out decimals);
                        }
                        sb.Append(args[index].ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture));
                        i = close + 1;
                        continue;
                    }
                }
                sb.Append(source[i]);
                i++;
            }
            return sb.ToString();
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (_textInfo == null || _textInfoFor != m_text)
                {
                    ForceMeshUpdate();
                }
                return _textInfo;
            }
        }

        public string GetParsedText()
        {
            return Parse(m_text, null);
        }

        public void ForceMeshUpdate()
        {
            ForceMeshUpdate(false, false);
        }

        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing)
        {
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            string parsed = Parse(m_text, links);
            TMP_TextInfo info = new TMP_TextInfo();
            info.textComponent = this;
            info.characterCount = parsed.Length;
            info.wordCount = parsed.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
            info.lineCount = parsed.Length == 0 ? 0 : parsed.Split('\n').Length;
            for (int i = 0; i < links.Count; i++)
            {
                TMP_LinkInfo l = links[i];
                l.textComponent = this;
                links[i] = l;
            }
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
            _textInfo = info;
            _textInfoFor = m_text;
        }

        /// <summary>The visible text (rich-text tags removed when richText is on), collecting links.</summary>
        private string Parse(string source, List<TMP_LinkInfo> links)
        {
            if (!richText)
            {
                return source;
            }
            StringBuilder sb = new StringBuilder();
            string openId = null;
            int openStart = 0;
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                int close = c == '<' ? source.IndexOf('>', i) : -1;
                if (close > i)
                {
                    string tag = source.Substring(i + 1, close - i - 1);
                    if (tag.StartsWith("link", StringComparison.OrdinalIgnoreCase))
                    {
                        int eq = tag.IndexOf('=');
                        openId = eq >= 0 ? tag.Substring(eq + 1).Trim().Trim('"', '\'') : string.Empty;
                        openStart = sb.Length;
                    }
                    else if (tag.Equals("/link", StringComparison.OrdinalIgnoreCase) && openId != null)
                    {
                        if (links != null)
                        {
                            links.Add(new TMP_LinkInfo
                            {
                                hashCode = openId.GetHashCode(),
                                linkIdLength = openId.Length,
                                linkTextfirstCharacterIndex = openStart,
                                linkTextLength = sb.Length - openStart,
                                Id = openId,
                                Text = sb.ToString(openStart, sb.Length - openStart)
                            });
                        }
                        openId = null;
                    }
                    i = close + 1;
                    continue;
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        public float preferredWidth
        {
            get { return GetParsedText().Length * m_fontSize * 0.5f; }
        }

        public float preferredHeight
        {
            get { return Math.Max(1, textInfo.lineCount) * m_fontSize * 1.2f; }
        }

        public Vector2 GetPreferredValues()
        {
            return new Vector2(preferredWidth, preferredHeight);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return new Vector2(Parse(text, null).Length * m_fontSize * 0.5f, m_fontSize * 1.2f);
        }

        public bool isTextOverflowing
        {
            get { return false; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>Index of the link under the position, or -1: the text is one line across its rectangle.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rt = text.rectTransform;
            if (rt == null)
            {
                return -1;
            }
            Vector3 world = camera != null ? camera.ScreenToWorldPoint(position) : position;
            Vector3 local = rt.InverseTransformPoint(world);
            Rect r = rt.rect;
            if (!r.Contains(new Vector2(local.x, local.y)))
            {
                return -1;
            }
            TMP_TextInfo info = text.textInfo;
            if (info.characterCount == 0 || r.width <= 0f)
            {
                return -1;
            }
            int charIndex = Mathf.Clamp((int)((local.x - r.xMin) / r.width * info.characterCount), 0, info.characterCount - 1);
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo l = info.linkInfo[i];
                if (charIndex >= l.linkTextfirstCharacterIndex && charIndex < l.linkTextfirstCharacterIndex + l.linkTextLength)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string m_Text = string.Empty;

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        [SerializeField]
        private SubmitEvent m_OnSubmit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (characterLimit > 0 && v.Length > characterLimit)
                {
                    v = v.Substring(0, characterLimit);
                }
                if (v == m_Text)
                {
                    return;
                }
                m_Text = v;
                if (textComponent != null)
                {
                    textComponent.text = v;
                }
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public bool isFocused { get; private set; }
        public bool readOnly { get; set; }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
        }

        public void ActivateInputField()
        {
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (isFocused)
            {
                isFocused = false;
                m_OnEndEdit.Invoke(m_Text);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            m_Text = input ?? string.Empty;
        }
    }
}
