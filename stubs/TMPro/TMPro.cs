// Plain stand-in for TextMeshPro (TMPro), written for this port. Nothing is drawn: the text and its colour are
// kept; textInfo lists the <link="id">...</link> tags of the text; for FindIntersectingLink the text is laid out as
// one line across its RectTransform, each visible character taking an equal width.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string Id;
        internal int FirstCharacterIndex;
        internal int Length;

        public string GetLinkID()
        {
            return Id;
        }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        /// <summary>Parsed from the current text: the visible characters and the link tags.</summary>
        public TMP_TextInfo textInfo
        {
            // Unlike TextMesh Pro, which fills textInfo when it builds the mesh and reads many
            // rich-text tags, each read here parses the text anew, drops every complete tag from
            // the visible characters and recognises only link and /link.
            get
            {
                TMP_TextInfo info = new TMP_TextInfo();
                List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
                StringBuilder visible = new StringBuilder();
                string openId = null;
                int openStart = 0;
                int i = 0;
                while (i < m_text.Length)
                {
                    int close = m_text[i] == '<' ? m_text.IndexOf('>', i) : -1;
                    if (close < 0)
                    {
                        visible.Append(m_text[i]);
                        i++;
                        continue;
                    }
                    string tag = m_text.Substring(i + 1, close - i - 1);
                    if (tag.StartsWith("link", StringComparison.OrdinalIgnoreCase))
                    {
                        int eq = tag.IndexOf('=');
                        openId = eq >= 0 ? tag.Substring(eq + 1).Trim().Trim('"', '\'') : string.Empty;
                        openStart = visible.Length;
                    }
                    else if (tag.Equals("/link", StringComparison.OrdinalIgnoreCase) && openId != null)
                    {
                        links.Add(new TMP_LinkInfo { Id = openId, FirstCharacterIndex = openStart, Length = visible.Length - openStart });
                        openId = null;
                    }
                    i = close + 1;
                }
                info.characterCount = visible.Length;
                info.linkInfo = links.ToArray();
                info.linkCount = links.Count;
                return info;
            }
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
        /// <summary>Index of the link under the position, or -1: the text is one line across its rectangle.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rt = text.rectTransform;
            Vector3 world = camera != null ? camera.ScreenToWorldPoint(position) : position;
            Vector3 local = rt.InverseTransformPoint(world);
            Rect r = rt.rect;
            TMP_TextInfo info = text.textInfo;
            if (!r.Contains(new Vector2(local.x, local.y)) || info.characterCount == 0)
            {
                return -1;
            }
            int charIndex = Mathf.Clamp((int)((local.x - r.xMin) / r.width * info.characterCount), 0, info.characterCount - 1);
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo l = info.linkInfo[i];
                if (charIndex >= l.FirstCharacterIndex && charIndex < l.FirstCharacterIndex + l.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField]
        private string m_Text = string.Empty;

        /// <summary>
        /// Setting text here only stores it, whereas TMP_InputField also updates its text component
        /// and raises onValueChanged.
        /// </summary>
        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
