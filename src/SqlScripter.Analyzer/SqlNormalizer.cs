/*
 * Prepares SQL text for rule searches. Mask blanks comments, and optionally the contents of string
 * literals, with spaces while keeping length and line ends, so a position found in masked text is
 * the same position in the original. Normalize then folds masked text into an upper-case,
 * single-spaced form without bracket quoting, and IndexOfKeyword looks for whole words in that
 * form. Normalize does not recognise comments, so Mask must run first.
 */
using System.Text;

namespace SqlScripter.Analyzer
{
    public static class SqlNormalizer
    {
        /// <summary>
        /// Blanks out comments, and the contents of string literals where asked, keeping line ends and the length of the text.
        /// </summary>
        public static string Mask(string text, bool maskStrings)
        {
            // Edits a copy while reading text unchanged, so the lookahead never sees blanks
            // already written.
            var result = new StringBuilder(text);
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                char next = i + 1 < text.Length ? text[i + 1] : '\0';
                // A -- comment is blanked up to the line end but not including it. This only
                // triggers outside strings and quoted names, because those branches consume their
                // own content.
                if (c == '-' && next == '-')
                {
                    while (i < text.Length && text[i] != '\n' && text[i] != '\r')
                        result[i++] = ' ';
                }
                else if (c == '/' && next == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (text[i] == '/' && i + 1 < text.Length && text[i + 1] == '*')
                        {
                            depth++;
                            Blank(result, i++);
                        }
                        else if (text[i] == '*' && i + 1 < text.Length && text[i + 1] == '/')
                        {
                            depth--;
                            Blank(result, i++);
                        }
                        Blank(result, i++);
                    }
                    while (depth > 0 && i < text.Length);
                }
                else if (c == '\'')
                {
                    i++;
                    // A doubled quote is an escaped quote, so 'it''s' stays one literal and the
                    // loop stops only at a single quote. The opening and closing quotes are never
                    // blanked, which keeps Normalize's quote toggling paired.
                    while (i < text.Length && !(text[i] == '\'' && (i + 1 >= text.Length || text[i + 1] != '\'')))
                    {
                        if (text[i] == '\'')
                            MaskChar(result, i++, maskStrings);
                        MaskChar(result, i++, maskStrings);
                    }
                    i++;
                }
                else if (c == '[' || c == '"')
                {
                    // Bracketed and double-quoted names are skipped but not blanked, so -- or '
                    // inside [a--b] is not taken for a comment or a string. A doubled closer such
                    // as ]] belongs to the name.
                    char close = c == '[' ? ']' : '"';
                    i++;
                    while (i < text.Length && !(text[i] == close && (i + 1 >= text.Length || text[i + 1] != close)))
                        i += text[i] == close ? 2 : 1;
                    i++;
                }
                else
                {
                    i++;
                }
            }
            return result.ToString();
        }

        static void MaskChar(StringBuilder text, int i, bool mask)
        {
            if (mask)
                Blank(text, i);
        }

        static void Blank(StringBuilder text, int i)
        {
            // Line ends are never blanked, so the masked text keeps the original line breaks.
            // Indexes past the end are ignored.
            if (i < text.Length && text[i] != '\n' && text[i] != '\r')
                text[i] = ' ';
        }

        /// <summary>
        /// Upper case, [ ] dropped, white space runs to one space; with removeStrings the string literals are emptied.
        /// The text is expected with its comments already masked.
        /// </summary>
        public static string Normalize(string maskedText, bool removeStrings)
        {
            var result = new StringBuilder(maskedText.Length);
            bool inString = false;
            bool space = false;
            foreach (char c in maskedText)
            {
                // A quote toggles inString and is itself kept, so with removeStrings 'abc' becomes
                // ''. Brackets inside a string are kept.
                if (c == '\'')
                    inString = !inString;
                else if (inString && removeStrings)
                    continue;
                else if (!inString && (c == '[' || c == ']'))
                    continue;

                // Whitespace, including the blanks Mask left, only sets a pending flag. One space
                // is written before the next kept character, so SELECT followed by spaces and a
                // line end, then a, gives SELECT A, and leading and trailing whitespace vanish.
                if (char.IsWhiteSpace(c))
                {
                    space = true;
                    continue;
                }
                if (space && result.Length > 0)
                    result.Append(' ');
                space = false;
                result.Append(char.ToUpperInvariant(c));
            }
            return result.ToString();
        }

        /// <summary>Index of the keyword as a whole word in a normalized text, or -1.</summary>
        public static int IndexOfKeyword(string normalizedText, string keyword)
        {
            // Ordinal search, so the keyword must be given in upper case to match normalized text.
            int index = normalizedText.IndexOf(keyword, System.StringComparison.Ordinal);
            while (index != -1)
            {
                int end = index + keyword.Length;
                // Accepts a hit only with a non-word character or a text edge on both sides. In
                // SELECT @FROMX FROM T, a search for FROM skips the first hit and returns the
                // second.
                if ((index == 0 || !IsWordChar(normalizedText[index - 1])) && (end >= normalizedText.Length || !IsWordChar(normalizedText[end])))
                    return index;
                index = normalizedText.IndexOf(keyword, index + 1, System.StringComparison.Ordinal);
            }
            return -1;
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
    }
}
