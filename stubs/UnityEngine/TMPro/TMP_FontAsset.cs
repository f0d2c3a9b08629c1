// Stand-in for TextMesh Pro's font asset (TMPro.TMP_FontAsset): a character table with no glyph data.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_Glyph
    {
    }

    /// <summary>The character table starts empty; whoever builds the asset fills it.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        private readonly Dictionary<int, TMP_Glyph> _characters = new Dictionary<int, TMP_Glyph>();

        public Dictionary<int, TMP_Glyph> characterDictionary
        {
            get { return _characters; }
        }
    }
}
