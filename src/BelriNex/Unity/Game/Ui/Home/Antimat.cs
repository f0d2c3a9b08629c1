/*
 * Walks the text and treats each run of letters as one word. Each word goes to FilterWord, which
 * marks every character covered by any occurrence of any root in the lowercased copy. Words with
 * no marks are kept. A marked word becomes the mask, or each run of marked characters becomes one
 * mask. Non-letters such as digits and punctuation are copied unchanged, and they split words.
 */
using System;
using System.Text;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// Word filter for player and clan names: a word holding a swear-word root is replaced by the
    /// mask, or only the root when wholeWords is off. Letter case is ignored.
    /// </summary>
    public class Antimat
    {
        private static readonly string[] Roots =
        {
            "хуй", "хуе", "хуё", "хуя", "пизд", "ебат", "ебан", "ёбан", "ебну", "бляд", "бля",
            "сука", "мудак", "залуп", "fuck", "shit", "cunt", "bitch"
        };

        private readonly string _mask;

        public Antimat(string mask)
        {
            _mask = mask;
        }

        public string RemoveMat(string text, bool wholeWords)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // The text is lowercased once, and positions in lower are used as positions in text.
            // This holds only while ToLowerInvariant keeps the length unchanged.
            var lower = text.ToLowerInvariant();
            var result = new StringBuilder(text.Length);
            var i = 0;
            while (i < text.Length)
            {
                if (!char.IsLetter(text[i]))
                {
                    result.Append(text[i++]);
                    continue;
                }
                var end = i;
                while (end < text.Length && char.IsLetter(text[end]))
                {
                    end++;
                }
                result.Append(FilterWord(text.Substring(i, end - i), lower.Substring(i, end - i), wholeWords));
                i = end;
            }
            return result.ToString();
        }

        private string FilterWord(string word, string lower, bool wholeWords)
        {
            var hit = new bool[word.Length];
            var found = false;
            foreach (var root in Roots)
            {
                var at = lower.IndexOf(root, StringComparison.Ordinal);
                while (at >= 0)
                {
                    for (var k = at; k < at + root.Length; k++)
                    {
                        hit[k] = true;
                    }
                    found = true;
                    // The next search starts at at + 1, so overlapping occurrences of the same
                    // root are marked too.
                    at = lower.IndexOf(root, at + 1, StringComparison.Ordinal);
                }
            }
            if (!found)
            {
                return word;
            }
            if (wholeWords)
            {
                // In this mode the word's length is not kept. The whole word becomes the mask
                // exactly as given.
                return _mask;
            }
            var result = new StringBuilder();
            for (var k = 0; k < word.Length; k++)
            {
                if (!hit[k])
                {
                    result.Append(word[k]);
                }
                else if (k == 0 || !hit[k - 1])
                {
                    // Adjacent or overlapping roots form one marked run and give a single mask.
                    // With mask "*", a word made of a letter, a root and a letter becomes that
                    // first letter, "*" and the last letter.
                    result.Append(_mask);
                }
            }
            return result.ToString();
        }
    }
}
