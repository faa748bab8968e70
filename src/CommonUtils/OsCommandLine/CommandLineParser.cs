/*
 * Parses an argument array against options registered beforehand: callers register them with
 * AddSwitch or AddValue, call Parse, then read results by ID with IsSwitchSet, IsValueSet or
 * GetValue. Each option is a private Option record held in one list, which Parse fills in and the
 * getters read back. Arguments are matched by alias after dropping a leading '-', ignoring case,
 * while results are looked up by exact ID. Outcomes come back as CommandLineParserReturnCode
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtils.OsCommandLine
{
    public class CommandLineParser : ICommandLineParser
    {
        /// <summary>
        /// Parse only ever sets IsSet to true and overwrites Value; nothing clears them.
        /// </summary>
        private class Option
        {
            public string Id;
            public string[] Aliases;
            public string Description;
            public bool TakesValue;
            public bool IsSet;
            /// <summary>
            /// Null until Parse sees the option.
            /// </summary>
            public string Value;
        }

        private readonly List<Option> m_options = new List<Option>();
        private string m_name;
        private string m_description;
        private string m_version;
        /// <summary>
        /// True until Parse gets a non-empty array; while true, Lookup fails every registered ID
        /// with ERROR_NO_COMMANDLINE_OPTIONS.
        /// </summary>
        private bool m_noOptions = true;

        public CommandLineParserReturnCode InitCommandLineParser(string name, string description, string version)
        {
            m_name = name;
            m_description = description;
            m_version = version;
            return CommandLineParserReturnCode.SUCCESS;
        }

        public CommandLineParserReturnCode AddSwitch(string id, string aliases, string description)
        {
            return AddOption(id, aliases, description, false);
        }

        public CommandLineParserReturnCode AddValue(string id, string aliases, string description)
        {
            return AddOption(id, aliases, description, true);
        }

        /// <summary>
        /// A valued option takes the next argument whatever it looks like, so { "-f", "-x" } stores
        /// "-x" as the value of -f. Options marked before a failure stay marked.
        /// </summary>
        public CommandLineParserReturnCode Parse(string[] args)
        {
            // Set before the loop, so a parse that fails part way still lets the getters read the
            // options marked so far.
            m_noOptions = (args.Length == 0);
            for (int i = 0; i < args.Length; i++)
            {
                Option option = null;
                // A lone "-" or a word without a leading dash leaves option null and is rejected,
                // so positional arguments are never accepted.
                if (args[i].Length > 1 && args[i][0] == '-')
                {
                    option = FindByAlias(args[i].Substring(1));
                }
                if (option == null)
                {
                    return CommandLineParserReturnCode.ERROR_UNKNOWN_COMMANDLINE_OPTION;
                }

                option.IsSet = true;
                if (option.TakesValue)
                {
                    // For example { "-i", "-f" } with -f valued ends here.
                    if (i + 1 >= args.Length)
                    {
                        return CommandLineParserReturnCode.ERROR_MISSING_COMMANDLINE_VALUE;
                    }
                    // Pre-increment skips the value so the loop does not read it as an option.
                    option.Value = args[++i];
                }
            }
            return CommandLineParserReturnCode.SUCCESS;
        }

        public CommandLineParserReturnCode IsSwitchSet(string id, out bool isSet)
        {
            Option option;
            CommandLineParserReturnCode ret = Lookup(id, out option);
            // Short-circuit keeps a null option from being read when the ID is unknown.
            isSet = (ret == CommandLineParserReturnCode.SUCCESS) && option.IsSet;
            return ret;
        }

        public CommandLineParserReturnCode IsValueSet(string id, out bool isSet)
        {
            return IsSwitchSet(id, out isSet);
        }

        public CommandLineParserReturnCode GetValue(string id, out string value)
        {
            Option option;
            CommandLineParserReturnCode ret = Lookup(id, out option);
            // Null also when the option was registered but not given.
            value = (ret == CommandLineParserReturnCode.SUCCESS) ? option.Value : null;
            return ret;
        }

        public void Help()
        {
            Console.WriteLine("{0} {1}", m_name, m_version);
            Console.WriteLine(m_description);
            foreach (var option in m_options)
            {
                string aliases = string.Join(", ", option.Aliases.Select(x => "-" + x));
                // Valued options get " <value>" after their aliases; that column is padded to 42
                // characters.
                Console.WriteLine("  {0,-42} {1}", aliases + (option.TakesValue ? " <value>" : string.Empty), option.Description);
            }
        }

        private CommandLineParserReturnCode AddOption(string id, string aliases, string description, bool takesValue)
        {
            // For example "h|help" gives the aliases h and help.
            string[] aliasList = aliases.Split('|');
            // IDs compare exactly, aliases ignoring case through FindByAlias.
            if (m_options.Any(x => x.Id == id) || aliasList.Any(x => FindByAlias(x) != null))
            {
                return CommandLineParserReturnCode.ERROR_DUPLICATE_COMMANDLINE_OPTION;
            }

            m_options.Add(new Option() { Id = id, Aliases = aliasList, Description = description, TakesValue = takesValue });
            return CommandLineParserReturnCode.SUCCESS;
        }

        private Option FindByAlias(string alias)
        {
            return m_options.FirstOrDefault(x => x.Aliases.Any(a => string.Equals(a, alias, StringComparison.OrdinalIgnoreCase)));
        }

        private CommandLineParserReturnCode Lookup(string id, out Option option)
        {
            // An unknown ID is reported first, even before Parse; only then is a missing or empty
            // parse reported.
            option = m_options.FirstOrDefault(x => x.Id == id);
            if (option == null)
            {
                return CommandLineParserReturnCode.ERROR_COMMANDLINE_OPTION_NOT_FOUND;
            }
            if (m_noOptions)
            {
                return CommandLineParserReturnCode.ERROR_NO_COMMANDLINE_OPTIONS;
            }
            return CommandLineParserReturnCode.SUCCESS;
        }
    }
}
