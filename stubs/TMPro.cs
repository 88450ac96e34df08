// Stand-in for TextMeshPro's TMP_Text and its text info. Regenerating parses the rich text into
// characters, lines and links; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        private string content = "";

        internal bool changed;

        public event Action<TMP_TextInfo> OnPreRenderText;

        public string text
        {
            get { return content; }
            set
            {
                if (value != content)
                {
                    content = value ?? "";
                    changed = true;
                }
            }
        }

        public Vector4 margin { get; set; }

        /// <summary>
        /// Each line is this high.
        /// </summary>
        public float fontSize { get; set; } = 36f;

        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        /// <summary>
        /// A tag is no character, `link="ID"` opens a link at the next character, and a character
        /// after "\n" stands on the next line, one fontSize lower.
        /// </summary>
        public void ForceMeshUpdate()
        {
            var characters = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            float top = rectTransform.rect.yMax - margin.y;
            int line = 0;
            for (int i = 0; i < content.Length; i++)
            {
                int end = content[i] == '<' ? content.IndexOf('>', i) : -1;
                if (end > 0)
                {
                    string tag = content.Substring(i + 1, end - i - 1);
                    if (tag.StartsWith("link=", StringComparison.Ordinal))
                    {
                        links.Add(new TMP_LinkInfo { id = tag.Substring(5).Trim('"'), linkTextfirstCharacterIndex = characters.Count });
                    }
                    i = end;
                    continue;
                }
                characters.Add(new TMP_CharacterInfo { ascender = top - line * fontSize });
                if (content[i] == '\n')
                {
                    line++;
                }
            }
            textInfo.characterInfo = characters.ToArray();
            textInfo.characterCount = characters.Count;
            textInfo.linkInfo = links.ToArray();
            textInfo.linkCount = links.Count;
            changed = false;
            OnPreRenderText?.Invoke(textInfo);
        }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public struct TMP_CharacterInfo
    {
        public float ascender;
    }

    public struct TMP_LinkInfo
    {
        internal string id;
        public int linkTextfirstCharacterIndex;

        public string GetLinkID()
        {
            return id;
        }
    }
}
