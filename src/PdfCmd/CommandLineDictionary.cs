/*
 * Turns an argument array into a string-to-string dictionary by splitting each argument at its
 * first equals sign into an option name and a value. Parser.Parse builds a CommandLineDictionary
 * and can lower-case the names so that callers look options up by lowercase keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PdfCmd
{
    namespace CommandLine
    {
        [Serializable()]
        public class CommandLineDictionary :
            Dictionary<string, string>
        {
            protected CommandLineDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public CommandLineDictionary()
            {
            }
        }

        public static class Parser
        {
            public static CommandLineDictionary Parse(string[] args, bool caseSensitive)
            {
                CommandLineDictionary dict = new CommandLineDictionary();

                foreach (string a in args)
                {
                    string name = "";
                    string value = "";

                    // Only the first '=' splits the argument, so "a=b=c" gives the name "a" and
                    // the value "b=c". An argument with no '=' keeps the value "".
                    int index = a.IndexOf("=", StringComparison.Ordinal);
                    if (index == -1)
                    {
                        //No = sign
                        name = a;
                    }
                    else
                    {
                        name = a.Substring(0, index);

                        // For "name=" nothing follows the '=', so the value stays "".
                        if (a.Length > index + 1)
                            value = a.Substring(index + 1, a.Length - index - 1);
                    }

                    //name and value refer to left and right side of =
                    //e.g. /printer="myprinter name"

                    if (!caseSensitive)
                        name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);

                    // Add throws on a repeated name, such as two input= arguments, so a duplicate
                    // fails the whole parse.
                    dict.Add(name, value);
                }

                return dict;
            }
        }
    }
}
