using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Foundation.Utility.Helpers
{
    /// <summary>
    /// Splits a free-text search into tokens and turns the tokens into a SQL WHERE clause that
    /// matches any of the given fields.
    /// </summary>
    public static class TextSearchParser
    {
        /// <summary>
        /// Splits on spaces and keeps a double-quoted phrase as one token. A null input throws at
        /// Trim.
        /// </summary>
        public static string[] ParseSearchString(string p_InputString)
        {
            // check the string...
            string temStr = p_InputString.Trim().ToUpper();
            // A bare AND/OR at either end would leave an operator with nothing on one side. The
            // whole input is wrapped in quotes so it becomes one phrase, e.g. `and cats` yields
            // the single token `and cats`. Its original casing is kept.
            if (temStr.StartsWith("AND ") ||
                temStr.StartsWith("OR ") ||
                temStr.EndsWith(" AND") ||
                temStr.EndsWith(" OR"))
            {
                p_InputString = String.Format("\"{0}\"", p_InputString);
            }

            //  define some search execution variables...
            List<char> d_SplitOnCharacter = new List<char>(" ".ToCharArray());   // the character that tokens must be split on...
            List<string> d_ParsedString = new List<string>();
            int openParentheses = 0;
            int closeParentheses = 0;
            string DisplayString = ""; // this is the string to display...
            int quoteDepth = 0; // detects if we are within quoted text...
            char[] p_InputCharacters = p_InputString.ToCharArray();

            for (int c_index = 0; c_index < p_InputCharacters.Length; c_index++)
            {
                // if we find a quote...
                if (p_InputCharacters[c_index] == '\"')
                {
                    // there might be 2 quotes next to each other
                    if (quoteDepth % 2 == 0)
                    {
                        // A quote opens a phrase only if another quote follows somewhere later. A
                        // lone quote is kept as a literal character, e.g. `5" pipe` gives `5"` and
                        // `pipe`.
                        if (p_InputString.Substring(c_index + 1).Contains("\""))
                        {
                            quoteDepth++;

                            // We did not really mean to enter this quote, so we're ignoring it.
                        }
                        else
                        {
                            DisplayString += p_InputCharacters[c_index].ToString();
                        }
                    }
                    else
                    {
                        // The closing quote always adds the phrase, even when it is empty, so `""`
                        // yields one empty token. An opening quote does not flush text before it,
                        // so `ab"cd"` gives the single token `abcd`.
                        quoteDepth++;

                        // this quote is closed so
                        // we add this item...
                        d_ParsedString.Add(DisplayString);
                        DisplayString = "";
                    }
                }
                else
                {
                    // get rid of all spaces...
                    if ((quoteDepth % 2 == 0) && (d_SplitOnCharacter.Contains(p_InputCharacters[c_index])))
                    {
                        // Runs of spaces outside quotes never produce empty tokens.
                        if (DisplayString != "")
                        {
                            d_ParsedString.Add(DisplayString);
                            DisplayString = "";
                        }
                    }
                    else
                    {
                        DisplayString += p_InputCharacters[c_index].ToString();
                    }
                }
            } // end if character array loop

            if (DisplayString != "")
            {
                d_ParsedString.Add(DisplayString);
            }

            if (quoteDepth % 2 == 1)
            {
                throw new Exception("Invalid search string: Unmatched quotes. " + quoteDepth.ToString() + " double quote characters found in search string.");
            }
            else if (openParentheses != closeParentheses)
            {
                throw new Exception("Invalid search string: Unmatched parentheses" + System.Environment.NewLine + System.Environment.NewLine + "The search string has " + openParentheses.ToString() + " open parentheses, and " + closeParentheses.ToString() + " close parentheses.");
            }

            if (d_ParsedString.Count == 1 && !IsSearchTermToken(d_ParsedString[0].ToString()))
            {
                throw new Exception("Invalid search string: An operator needs a search term on each side.");
            }

            for (int i = 1; i < d_ParsedString.Count; i++)
            {
                if (!IsSearchTermToken(d_ParsedString[i - 1].ToString()) && !IsSearchTermToken(d_ParsedString[i].ToString()))
                {
                    throw new Exception("Invalid search string: Two operators in a row.");
                }
            }

            return d_ParsedString.ToArray();
        }

        /// <summary>
        /// Determines if a token is a search term
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static bool IsSearchTermToken(string token)
        {
            // Only an exact, case-insensitive AND or OR is an operator. `Or` is an operator; `and
            // cats` is a search term.
            if (token.ToLower() == "and" || token.ToLower() == "or")
            {
                return false;
            }

            return true;	//it's a regular token
        }

        /// <summary>
        /// Converts the search strings to a where clause
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="tokens"></param>
        /// <returns></returns>
        public static string CreateWhereClause(string[] fields, string[] tokens)
        {
            // Each search term becomes a parenthesised OR over every field, and operator tokens
            // are copied between the groups as typed; two terms in a row are joined with AND.
            // For example, fields {Name, City} and tokens
            // {Ann, or, Rome} give `WHERE (LOWER(Name) LIKE '%ann%' OR LOWER(City) LIKE '%ann%')
            // or (LOWER(Name) LIKE '%rome%' OR LOWER(City) LIKE '%rome%')`.
            string whereClause = "";

            for (int k = 0; k < tokens.Length; k++)
            {
                if (IsSearchTermToken(tokens[k]))
                {
                    if (k > 0 && IsSearchTermToken(tokens[k - 1]))
                    {
                        whereClause += " AND";
                    }

                    whereClause += " (";
                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (i > 0)
                        {
                            whereClause += " OR ";
                        }

                        // The term is lowercased to match LOWER(field). Each single quote is
                        // doubled so the term stays inside the string literal, e.g. O'Neil becomes
                        // '%o''neil%'.
                        whereClause += "LOWER(" + fields[i] + ") LIKE " + "'%" + tokens[k].ToLower().Replace("'", "''") + "%'";
                    }

                    whereClause += ")";
                }
                else
                {
                    whereClause += " " + tokens[k];
                }
            }

            // With no tokens the result is an empty string with no WHERE keyword, so callers can
            // append it unconditionally.
            if (whereClause != "")
            {
                whereClause = "WHERE" + whereClause;
            }

            return whereClause;
        }
    }
}
