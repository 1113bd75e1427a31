using System;
using System.Linq;

namespace Solvalix.Foundation.Utility.Helpers
{
    /// <summary>
    /// Splits one delimited text line into fields.
    /// </summary>
    public class CsvFileHelper
    {
        #region Static methods

        /// <summary>
        /// Parses a text record and returns a string array containing the text found.
        /// </summary>
        /// <param name="line">Text containg fields.</param>
        /// <param name="delimChar">Delimiter character.</param>
        /// <param name="quoteChar">Quote character.</param>
        /// <param name="removeQuotes">Remove quotes or not.</param>
        /// <returns></returns>
        public static System.Collections.ArrayList ParseTextRecord(String line, String delimChar, String quoteChar, Boolean removeQuotes)
        {
            // An empty line returns an empty list, and null arguments throw at Trim. Because the
            // delimiter and quote are trimmed, a tab delimiter becomes empty and matches nothing,
            // so the whole line comes back as one field.
            System.Collections.ArrayList elements = new System.Collections.ArrayList();
            String str = "";

            int p_s = 0;
            int p_currentPosition = 0;
            int p_strLength = 0;
            int p_currRight = 0;
            Boolean p_fieldHasStartQuote = false;
            Boolean p_usingQuotes = false;

            // Test on trimed line...
            line = line.Trim();
            delimChar = delimChar.Trim();
            quoteChar = quoteChar.Trim();

            p_strLength = line.Length;

            // Characters are compared one at a time against the whole quote string, so a quote
            // string longer than one character never matches.
            if (quoteChar.Length > 0)
            {
                p_usingQuotes = true;
            }

            try
            {
                // Set the static variable
                p_s = 0;

                // Make a loop from S to End
                for (p_currentPosition = p_s; p_currentPosition < p_strLength; p_currentPosition++)
                {
                    // Get the current position: left
                    String currLeft = line.Substring(p_currentPosition, 1);

                    // It is a quote, set the boolean as true...
                    if (currLeft.Equals(quoteChar))
                    {
                        // A quote anywhere in the current field marks it as quoted until that
                        // field is closed, not only a quote in its first position.
                        p_fieldHasStartQuote = true;
                    }

                    // Compare T1 = L = "delim", to set or release the boolean...
                    if (currLeft.Equals(delimChar))
                    {
                        // When quotes are enabled, a field that has no quote in it is cut at each
                        // delimiter and trimmed, the same as when quotes are disabled.
                        if (p_usingQuotes == true)
                        {
                            // if the position of the quote is true, retrieve the values between quotes...
                            // Else, retrieve the values between the range S and Position...
                            if (p_fieldHasStartQuote == true)
                            {
                                int p_fieldEnd = p_currentPosition;
                                for (p_currRight = (p_currentPosition - 1); p_currRight >= 0; p_currRight--)
                                {
                                    if (line.Substring(p_currRight, 1).Equals(" "))
                                    {
                                        p_fieldEnd--; // Ignore last space (This is for Trim at the end of this function)
                                    }
                                    else
                                    {
                                        // A quoted field closes only when its last character
                                        // before the delimiter is a quote other than the field's
                                        // first character. Otherwise the delimiter stays inside
                                        // the field, so `"a,b"` is one field.
                                        if (line.Substring(p_currRight, 1).Equals(quoteChar) &&
                                            ((p_fieldEnd - 1) != p_s))
                                        {
                                            // A quoted field is kept with its quotes and without
                                            // trimming unless removeQuotes is set.
                                            elements.Add(line.Substring(p_s, (p_fieldEnd - p_s)));

                                            // Test if we want to remove the quotes
                                            if (removeQuotes == true)
                                            {
                                                // Strips at most one leading and one trailing quote.
                                                // Doubled quotes inside are left as they are, e.g.
                                                // `"say ""hi"""` gives `say ""hi""`.
                                                if (elements.Count > 0)
                                                {
                                                    str = (String)elements[elements.Count - 1];
                                                    if (str.Substring(0, 1).Equals(quoteChar))
                                                    {
                                                        str = str.Substring(1);
                                                    }

                                                    if (str.Substring(str.Length - 1, 1).Equals(quoteChar))
                                                    {
                                                        str = str.Substring(0, str.Length - 1);
                                                    }

                                                    elements[elements.Count - 1] = str;
                                                }
                                            }

                                            // Update variables...
                                            p_s = p_currentPosition + 1;

                                            // Release the boolean...
                                            p_fieldHasStartQuote = false;

                                            // Get only in a specific range for boundry cases...
                                            break;
                                        }

                                        // The field is still open, the delimiter belongs to it...
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // No Quotes, simply add de field...
                                elements.Add(line.Substring(p_s, (p_currentPosition - p_s)).Trim());

                                // Update variables...
                                p_s = p_currentPosition + 1;

                                // Release the boolean...
                                p_fieldHasStartQuote = false;
                            }
                        }
                        else
                        {
                            // No Quotes, simply add de field...
                            elements.Add(line.Substring(p_s, (p_currentPosition - p_s)).Trim());

                            // Update variables...
                            p_s = p_currentPosition + 1;
                        }
                    }

                    // Final field...
                    if (p_currentPosition == (p_strLength - 1))
                    {
                        if (p_usingQuotes == true)
                        {
                            elements.Add(line.Substring(p_s).Trim());

                            // Test if we want to remove the quotes
                            if (removeQuotes == true)
                            {
                                if (elements.Count > 0 && ((String)elements[elements.Count - 1]).Length > 0)
                                {
                                    str = (String)elements[elements.Count - 1];

                                    if (str.Substring(0, 1).Equals(quoteChar))
                                    {
                                        str = str.Substring(1);
                                    }

                                    if (str.Length > 0 && str.Substring(str.Length - 1, 1).Equals(quoteChar))
                                    {
                                        str = str.Substring(0, str.Length - 1);
                                    }

                                    elements[elements.Count - 1] = str;
                                }
                            }
                        }
                        else
                        {
                            // With quotes disabled, the last field is the trimmed text after the
                            // last delimiter. `a,,b` gives a, empty, b, and `a,b,` gives a, b and
                            // an empty last field.
                            elements.Add(line.Substring(p_s).Trim());
                        }
                    }
                } // End For...
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return elements;
        }

        #endregion
    }
}
