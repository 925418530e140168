// Stand-in for TextMesh Pro's assets (TMP_FontAsset, TMP_SpriteAsset, TMP_SpriteGlyph,
// TMP_SpriteCharacter): they hold the tables and materials code gives them; no glyph is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        private readonly Dictionary<string, int> m_NameLookup = new Dictionary<string, int>();

        public Material material;

        public Texture spriteSheet;

        public List<TMP_SpriteGlyph> spriteGlyphTable { get; } = new List<TMP_SpriteGlyph>();

        public List<TMP_SpriteCharacter> spriteCharacterTable { get; } = new List<TMP_SpriteCharacter>();

        // Indexes the sprite characters by name, as <sprite name="..."> tags look them up.
        public void UpdateLookupTables()
        {
            m_NameLookup.Clear();
            for (int i = 0; i < spriteCharacterTable.Count; i++)
            {
                string n = spriteCharacterTable[i].name;
                if (n != null && !m_NameLookup.ContainsKey(n))
                    m_NameLookup.Add(n, i);
            }
        }
    }

    public class TMP_SpriteGlyph
    {
        public uint index { get; set; }

        public GlyphRect glyphRect { get; set; }

        public GlyphMetrics metrics { get; set; }

        public float scale { get; set; } = 1f;

        public int atlasIndex { get; set; }
    }

    public class TMP_SpriteCharacter
    {
        public TMP_SpriteCharacter(uint unicode, TMP_SpriteGlyph glyph)
        {
            this.unicode = unicode;
            this.glyph = glyph;
        }

        public string name { get; set; }

        public uint unicode { get; set; }

        public TMP_SpriteGlyph glyph { get; }

        public float scale { get; set; } = 1f;
    }
}
