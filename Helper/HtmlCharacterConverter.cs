/*
 * Replaces each character found in a fixed table of Latin-1 letters and symbols with its named
 * HTML entity and leaves every other character as it is. The constructor fills the per-instance
 * dictionary once. Purge then scans the input one UTF-16 unit at a time, copies runs with no match
 * in bulk and inserts the entity text for each match. Characters not in the table, including <, >
 * and &, pass through unchanged. Purge keeps its working state in locals, so one instance can
 * serve repeated calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Helper
{
    public class HTMLCharacterConverter
    {
        // https://developer.mozilla.org/de/docs/Web/HTML/Element/Zeichenreferenz

        private Dictionary<char, string> criticals = new Dictionary<char, string>();

        /// <summary>
        /// Fills the table with 94 character-to-entity pairs. Dictionary.Add throws
        /// ArgumentException on a repeated key, so listing a character twice here makes
        /// construction fail rather than replacing the earlier entity.
        /// </summary>
        public HTMLCharacterConverter()
        {
            criticals.Add('¡', "&iexcl;");
            criticals.Add('¢', "&cent;");
            criticals.Add('£', "&pound;");
            criticals.Add('¤', "&curren;");
            criticals.Add('¥', "&yen;");
            criticals.Add('¦', "&brvbar;");
            criticals.Add('§', "&sect;");
            criticals.Add('¨', "&uml;");
            criticals.Add('©', "&copy;");
            criticals.Add('ª', "&ordf;");
            criticals.Add('«', "&laquo;");
            criticals.Add('¬', "&not;");
            // The soft hyphen is invisible in source, so it is written as a Unicode escape; it
            // still maps to its entity like the visible entries.
            criticals.Add('\u00AD', "&shy;");
            criticals.Add('®', "&reg;");
            criticals.Add('¯', "&macr;");
            criticals.Add('°', "&deg;");
            criticals.Add('±', "&plusmn;");
            criticals.Add('²', "&sup2;");
            criticals.Add('³', "&sup3;");
            criticals.Add('´', "&acute;");
            criticals.Add('µ', "&micro;");
            criticals.Add('¶', "&para;");
            criticals.Add('¸', "&cedil;");
            criticals.Add('¹', "&sup1;");
            criticals.Add('º', "&ordm;");
            criticals.Add('»', "&raquo;");
            criticals.Add('¼', "&frac14;");
            criticals.Add('½', "&frac12;");
            criticals.Add('¾', "&frac34;");
            criticals.Add('¿', "&iquest;");
            criticals.Add('À', "&Agrave;");
            criticals.Add('Á', "&Aacute;");
            criticals.Add('Â', "&Acirc;");
            criticals.Add('Ã', "&Atilde;");
            criticals.Add('Ä', "&Auml;");
            criticals.Add('Å', "&Aring;");
            criticals.Add('Æ', "&AElig;");
            criticals.Add('Ç', "&Ccedil;");
            criticals.Add('È', "&Egrave;");
            criticals.Add('É', "&Eacute;");
            criticals.Add('Ê', "&Ecirc;");
            criticals.Add('Ë', "&Euml;");
            criticals.Add('Ì', "&Igrave;");
            criticals.Add('Í', "&Iacute;");
            criticals.Add('Î', "&Icirc;");
            criticals.Add('Ï', "&Iuml;");
            criticals.Add('Ð', "&ETH;");
            criticals.Add('Ñ', "&Ntilde;");
            criticals.Add('Ò', "&Ograve;");
            criticals.Add('Ó', "&Oacute;");
            criticals.Add('Ô', "&Ocirc;");
            criticals.Add('Õ', "&Otilde;");
            criticals.Add('Ö', "&Ouml;");
            criticals.Add('×', "&times;");
            criticals.Add('Ø', "&Oslash;");
            criticals.Add('Ù', "&Ugrave;");
            criticals.Add('Ú', "&Uacute;");
            criticals.Add('Û', "&Ucirc;");
            criticals.Add('Ü', "&Uuml;");
            criticals.Add('Ý', "&Yacute;");
            criticals.Add('Þ', "&THORN;");
            criticals.Add('ß', "&szlig;");
            criticals.Add('à', "&agrave;");
            criticals.Add('á', "&aacute;");
            criticals.Add('â', "&acirc;");
            criticals.Add('ã', "&atilde;");
            criticals.Add('ä', "&auml;");
            criticals.Add('å', "&aring;");
            criticals.Add('æ', "&aelig;");
            criticals.Add('ç', "&ccedil;");
            criticals.Add('è', "&egrave;");
            criticals.Add('é', "&eacute;");
            criticals.Add('ê', "&ecirc;");
            criticals.Add('ë', "&euml;");
            criticals.Add('ì', "&igrave;");
            criticals.Add('í', "&iacute;");
            criticals.Add('î', "&icirc;");
            criticals.Add('ï', "&iuml;");
            criticals.Add('ð', "&eth;");
            criticals.Add('ñ', "&ntilde;");
            criticals.Add('ò', "&ograve;");
            criticals.Add('ó', "&oacute;");
            criticals.Add('ô', "&ocirc;");
            criticals.Add('õ', "&otilde;");
            criticals.Add('ö', "&ouml;");
            criticals.Add('÷', "&divide;");
            criticals.Add('ø', "&oslash;");
            criticals.Add('ù', "&ugrave;");
            criticals.Add('ú', "&uacute;");
            criticals.Add('û', "&ucirc;");
            criticals.Add('ü', "&uuml;");
            criticals.Add('ý', "&yacute;");
            criticals.Add('þ', "&thorn;");
            criticals.Add('ÿ', "&yuml;");
        }

        /// <summary>
        /// Returns text with each table character replaced by its entity; an empty string returns
        /// empty, and a null text throws at text.Length. Example: "Grüße" gives
        /// "Gr&amp;uuml;&amp;szlig;e". At i=2 the run "Gr" is copied, then &amp;uuml;, and
        /// laststart becomes 3; at i=3 an empty run is copied before &amp;szlig;; after the loop
        /// the tail "e" is appended.
        /// </summary>
        public string Purge(String text)
        {
            StringBuilder sb = new StringBuilder();


            // Start of the pending run of characters that need no replacement; it moves past each
            // match.
            int laststart = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (criticals.ContainsKey(ch))
                {
                    // Copies the unmatched run before the current character; this must come before
                    // the entity so the output keeps the input order.
                    sb.Append(text.Substring(laststart, i - laststart));
                    sb.Append(criticals[ch]);
                    laststart = i + 1;
                }
            }
            // Appends whatever follows the last match, or the whole input when nothing matched.
            sb.Append(text.Substring(laststart));
            return sb.ToString();
        }

    }
}
