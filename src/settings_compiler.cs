/*
 * Compiles a small settings language into a settings_compilation_result that controls how family
 * types are named and which OmniClass code is set. compile_file or compile_string loads raw lines,
 * and compile_lines hands them to the Tokenizer to build a token stream. parse_tokens then
 * consumes that stream command by command, writing each command's value into the shared result
 * field. Each compile call resets the result's flags first, and get_compiler_result returns the
 * same object the parser filled. An error stops compilation and is reported through err_msg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Tokenizer;

namespace ixdetro
{
    /*
        documentation on the syntax of settings file. 
        parsed by the Tokenizer.dll library. 

        2 creation
            set family_type_name creation_RFA.rfa


        2 prefiex
            prefix family_type_name with XXXX

        3 postfix 
            postfix familiy_type_name with XXXX

        2 omni_class_code
            set omni_class_code 
    */
    public class settings_compiler
    {
        private List<string> raw_lines = new List<string>();
        private List<string> comment_free_lines = new List<string>();
        /// <summary>
        /// One instance is reused across compile calls; callers holding it from get_compiler_result
        /// see it change on the next compile.
        /// </summary>
        private settings_compilation_result result = new settings_compilation_result();

        Tokenizer.Tokenizer tokenizer = new Tokenizer.Tokenizer();
        /// <summary>
        /// Applied only to the value token of each command; the keywords are checked by exact,
        /// case-sensitive comparison instead.
        /// </summary>
        Regex token_rule = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9_.-]+$");// tokens are alpha-numeric characters, underscore, dot and dash


        private readonly string set = "set";
        private readonly string omni_class_code = "omni_class_code";
        private readonly string family_type_name = "family_type_name";
        private readonly string prefix = "prefix";
        private readonly string postfix = "postfix";
        private readonly string with = "with";

        public bool compile_file(string file_path, out string err_msg)
        {
            // The reset comes first, so even a compile that fails at the path checks leaves no
            // flags from earlier runs; a failure partway through the tokens keeps what the
            // commands before it set.
            result.clear(); // reset result

            if (file_path == null)
            {
                err_msg = "file path is null.";
                return false;
            }


            if (!File.Exists(file_path))
            {
                err_msg = "file does not exist.";
                return false;
            }


            if (!this.read_raw_lines(file_path, out string parse_err_msg))
            {
                err_msg = parse_err_msg;
                return false;
            }

            if (!this.compile_lines(out parse_err_msg))
            {
                err_msg = parse_err_msg;
                return false;
            }

            err_msg = null;
            return true;
        }

        public bool compile_string( string input, out string err_msg)
        {
            result.clear(); // reset result

            this.raw_lines.Clear();
            // The whole string is passed to the tokenizer as a single raw line.
            this.raw_lines.Add(input);

            if (!this.compile_lines(out string parse_err_msg))
            {
                err_msg = parse_err_msg;
                return false;
            }

            err_msg = null;
            return true;
        }

        public settings_compilation_result get_compiler_result()
        {
            return result;
        }

       

        private bool compile_lines(out string err_msg)
        {
            // The tokenizer keeps its own state: raw input is loaded, then tokenized, and only
            // then can parse_tokens read tokens from it.
            if (!tokenizer.process_raw_input(this.raw_lines.ToArray(),out string tok_err))
            {
                err_msg = tok_err;
                return false; // failed to parse tokens
            }

            if (!tokenizer.tokenize(out string tok_err2))
            {
                err_msg = tok_err2;
                return false;
            }

            if (!parse_tokens(out string parse_err_msg))
            {
                err_msg = parse_err_msg;
                return false;
            }


            err_msg = null;
            return true;
        }

        private bool read_raw_lines(string file_path, out string err_msg)
        {
            this.raw_lines.Clear();


            try
            {
                // The file is read in full into a new list; any IO error is reported with one
                // generic message.
                this.raw_lines = File.ReadLines(file_path).ToList<string>();
            }
            catch (Exception ex)
            {
                err_msg = "error in reading the file.";
                return false;
            }

            err_msg = "";

            return true;
        }

        private bool parse_tokens( out string err_msg)
        {
            // rewind puts the tokenizer back at the first token so parsing starts from the
            // beginning of this input.
            tokenizer.rewind();
            while (tokenizer.has_token())
            {
                // Each call consumes one whole command; a later command of the same kind
                // overwrites an earlier one, so two prefix lines keep the second value.
                if (!this.parse_command( out string parse_err_msg))
                {
                    err_msg = parse_err_msg;
                    return false;
                }
            }
            err_msg = "";
            return true;
        }

        private bool parse_command( out string err_msg)
        {
            err_msg = "not enough tokens";
            if (!tokenizer.has_token())
                return false; // not enough tokens

            string command_token = tokenizer.next_token();

            // This message is kept as the error for every early return caused by running out of
            // tokens in the prefix, postfix and set branches.
            err_msg = $"{command_token} command does not have enough tokens";
            // prefix family_type_name with XXXXX
            if ( command_token == prefix)
            {
                if (!tokenizer.has_token())
                    return false; // not enough tokens

                string next_token = tokenizer.next_token();
               

                if (!tokenizer.has_token())
                    return false; // not enough tokens

                 string next_next_token = tokenizer.next_token();

                if (!tokenizer.has_token())
                    return false; // not enough tokens

                // The fourth token is the prefix itself; for example, prefix family_type_name with
                // A_ stores A_.
                string last_token = tokenizer.next_token();

                // check prefix token
                if (!token_rule.IsMatch(last_token))
                {
                    // The value check runs before the keyword check, so a line with both problems
                    // reports the invalid character.
                    err_msg = $"syntax error : invalid char in {last_token}";
                    return false;
                }

                // The second and third tokens must be exactly family_type_name and with; all four
                // tokens are consumed even when they don't match.
                if ( next_token != family_type_name || next_next_token != with)
                {
                    err_msg = $"syntax error : {command_token} {next_token} {next_next_token} {last_token}";
                    return false;
                        
                }


                result.is_prefix = true;
                result.family_type_name_prefix = last_token;

            }
            else if (command_token == postfix)
            {
                if (!tokenizer.has_token())
                    return false; // not enough tokens

                string next_token = tokenizer.next_token();


                if (!tokenizer.has_token())
                    return false; // not enough tokens

                string next_next_token = tokenizer.next_token();

                if (!tokenizer.has_token())
                    return false; // not enough tokens

                // postfix mirrors prefix: postfix family_type_name with _v2 sets
                // family_type_name_postfix to _v2.
                string last_token = tokenizer.next_token();

                // check for validity of the token name.
                if (!token_rule.IsMatch(last_token))
                {
                    err_msg = $"syntax error : invalid char in {last_token}";
                    return false;
                }

                if (next_token != family_type_name || next_next_token != with)
                {
                    err_msg = $"syntax error : {command_token} {next_token} {next_next_token} {last_token}";
                    return false;
                }


                result.is_postfix = true;
                result.family_type_name_postfix = last_token;
            }
            else if (command_token == set)
            {
                // there are at least two tokens
                if (!tokenizer.has_token())
                    return false; // not enough tokens

                string next_token = tokenizer.next_token();


                if (!tokenizer.has_token())
                    return false; // not enough tokens

                // set takes exactly two tokens after it; for example, set omni_class_code 23.40
                // stores the code as text.
                string last_token = tokenizer.next_token();

                // check for validity of the token name.
                if (!token_rule.IsMatch(last_token))
                {
                    err_msg = $"syntax error : invalid char in {last_token}";
                    return false;
                }

                if ( next_token == family_type_name)
                {
                    result.set_family_type_name = true;
                    result.family_type_name = last_token;
                }
                else if ( next_token == omni_class_code)
                {
                    result.set_omni_class_code = true;
                    result.omni_class_code = last_token;
                }
                else
                {
                    // An unknown key after set is rejected, but only after the value has passed
                    // the token rule.
                    err_msg = $"syntax error : {command_token} {next_token} {last_token}";
                    return false;
                }
            }
            else
            {

                err_msg = $"invalid command : {command_token}";
                return false;
            }

            
            return true;
        }



    }




    /// <summary>
    /// Plain data filled by settings_compiler and read when building families; each flag tells
    /// whether its matching string field holds a value.
    /// </summary>
    public class settings_compilation_result
    {
        public string family_type_name;

        public string omni_class_code;

        // suffix property
        public string family_type_name_prefix;
        public string family_type_name_postfix;

        public bool set_family_type_name = false;
        public bool set_omni_class_code = false;

        public bool is_prefix = false;
        public bool is_postfix = false;

        /// <summary>
        /// Rebuilds the settings text in a fixed order; for a result produced by the compiler,
        /// compiling this output gives the same flags and values.
        /// </summary>
        public override string ToString()
        {
            string o ="";

            if (set_family_type_name)
                o += $"set family_type_name {family_type_name}\n";

            if ( is_prefix)
                o += $"prefix family_type_name with {family_type_name_prefix}\n";

            if ( is_postfix)
                o += $"postfix family_type_name with {family_type_name_postfix}\n";

            if (set_omni_class_code)
                o += $"set omni_class_code {omni_class_code}\n";


            return o;
        }

        /// <summary>
        /// Order matters: the set name replaces input_name first, then the prefix and postfix wrap
        /// it; for example, input chair with only postfix _v2 gives chair_v2.
        /// </summary>
        public string get_family_type_name( string input_name)
        {
            string o = input_name;

            if (set_family_type_name)
            {
                o = family_type_name;
            }

            if ( is_prefix)
            {
                o = family_type_name_prefix + o;
            }

            if ( is_postfix)
            {
                o = o + family_type_name_postfix;
            }

            return o;
        }

        public string get_omni_class_code()
        {
            // Meaningful only when set_omni_class_code is true, since clear leaves the string
            // fields as they were.
            return omni_class_code;
        }

        /// <summary>
        /// Only the flags are reset; the strings keep their old values, but ToString,
        /// get_family_type_name and the naming code in main check the flags first.
        /// </summary>
        public void clear()
        {
            set_family_type_name = false;
            set_omni_class_code = false;
            is_prefix = false;
            is_postfix = false;
        }

    }

   
}
