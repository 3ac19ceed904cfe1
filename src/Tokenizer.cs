/*
 * Keeps the lines given to process_raw_input, splits them into one flat token list in tokenize,
 * and hands the tokens out through has_token and next_token from a cursor that tokenize and rewind
 * reset to zero. tokenize works on whatever lines the last process_raw_input stored. Calling
 * next_token when has_token is false throws, because it indexes past the list.
 */
namespace Tokenizer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Splits raw lines into tokens on white space, newlines included, and hands them out in order.
    /// </summary>
    public class Tokenizer
    {
        private string[] raw_lines = new string[0];
        private List<string> tokens = new List<string>();
        private int position = 0;

        public bool process_raw_input(string[] lines, out string err_msg)
        {
            raw_lines = lines;
            if (raw_lines.Length == 0)
            {
                err_msg = "no input lines.";
                return false;
            }

            err_msg = null;
            return true;
        }

        public bool tokenize(out string err_msg)
        {
            tokens.Clear();
            position = 0;
            if (raw_lines.Length == 0)
            {
                err_msg = "no input to tokenize.";
                return false;
            }

            foreach (string line in raw_lines)
            {
                // A null separator array splits on every white-space character, and
                // RemoveEmptyEntries drops the gaps, so "a  b" gives two tokens and a blank line
                // gives none.
                tokens.AddRange(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            }

            err_msg = null;
            return true;
        }

        public void rewind()
        {
            position = 0;
        }

        public bool has_token()
        {
            return position < tokens.Count;
        }

        public string next_token()
        {
            return tokens[position++];
        }
    }
}
