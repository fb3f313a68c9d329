/*
 * Splits one text line into field values by a separator, honouring a qualifier character. It scans
 * character by character and tracks whether it is inside a qualified span. For example, with ','
 * and '"', `a,"b,c",d` gives ["a","b,c","d"].
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DaldaTra.Common
{
    public static class clsAppUtility
    {
        public static String[] ParseDelimitedQualifiedString(String line, Char separator, Char qualifier, Boolean isTrim)
        {
            // a separator inside qualifiers does not split; a doubled qualifier inside qualifiers is one literal qualifier
            List<String> values = new List<String>();
            StringBuilder value = new StringBuilder();
            Boolean isQualified = false;
            for (Int32 i = 0; i < line.Length; i++)
            {
                Char c = line[i];
                if (c == qualifier)
                {
                    // A doubled qualifier is recognised only inside a qualified span, so `"say
                    // ""hi"""` becomes `say "hi"`. Outside a span, each qualifier only toggles the
                    // state.
                    if (isQualified && i + 1 < line.Length && line[i + 1] == qualifier)
                    {
                        value.Append(qualifier);
                        i++;
                    }
                    else
                    {
                        // Qualifier characters are never copied into the value, and an unclosed
                        // span keeps every later separator in the same value.
                        isQualified = !isQualified;
                    }
                }
                else if (c == separator && !isQualified)
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else
                {
                    value.Append(c);
                }
            }
            // The last value is added after the loop, so "a," gives ["a",""] and an empty line
            // gives one empty value.
            values.Add(value.ToString());
            String[] parsed = values.ToArray();
            // Trimming runs after unquoting, so ` " x " ` becomes "x", even though the spaces were
            // inside the qualifiers.
            if (isTrim)
            {
                for (Int32 i = 0; i < parsed.Length; i++)
                {
                    parsed[i] = parsed[i].Trim();
                }
            }
            return parsed;
        }
    }
}
