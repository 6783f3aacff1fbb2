/*
 * Parses a command-line array into key/value pairs, where an argument starting with the prefix
 * ("-" by default) is a key and the argument after it is its value. Subclasses look values up
 * through ReadValue and HasKey, which accept a name with or without the prefix. Parsing happens
 * only in the constructors, and nothing else adds to the dictionary afterwards.
 */
using System;
using System.Collections.Generic;

namespace Automation
 {
    class PrefixedSettingsBase
     {
        private const string DefaultPrefix = "-";
        private readonly string _prefix;
        /// <summary>
        /// Keys are stored with their prefix, exactly as given on the command line, and are
        /// compared without regard to case.
        /// </summary>
        private Dictionary<string, string> _values = new Dictionary<string, string>(
            StringComparer.OrdinalIgnoreCase);
        protected PrefixedSettingsBase(string[] args, string prefix)
         {
            // A null or empty prefix falls back to "-", which keeps IsPrefixed from matching every
            // argument through an empty StartsWith.
            _prefix = !string.IsNullOrEmpty(prefix)
                ? prefix
                : DefaultPrefix;
            if (args != null && args.Length != 0)
             {
                ParseArguments(args);
            }
        }
        protected PrefixedSettingsBase(string[] args)
         {
            _prefix = DefaultPrefix;
            if (args != null)
             {
                if (args.Length != 0)
                 {
                    ParseArguments(args);
                }
            }
        }
        protected string Prefix {
            get {
                return _prefix;
            }
        }
        /// <summary>
        /// Example: {"-Browser", "firefox", "stray", "-Sid"} yields only "-Browser" = "firefox".
        /// "stray" has no prefix and is skipped, and the trailing "-Sid" has no following argument,
        /// so it is dropped. For a repeated key the first occurrence wins. A value that itself
        /// starts with the prefix is still taken as a value, because index skips past it.
        /// </summary>
        void ParseArguments(string[] args)
        {
            for (int index = 0; index < args.Length; index++)
             {
                string key = string.Empty;
                string value = string.Empty;
                if (!string.IsNullOrEmpty(args[index]))
                 {
                    if (IsPrefixed(args[index])
                            && (index + 1) < args.Length)
                     {
                        key = args[index];
                        value = args[index + 1];
                        if (!_values.ContainsKey(key))
                         {
                            _values.Add(key, value);
                        }
                        index++;
                    }
                }
            }
        }
        protected virtual bool HasKey(string key)
         {
            string foundKey;
            return TryGetKey(key, out foundKey);
        }
        protected virtual string ReadValue(string key)
         {
            string foundKey;

            if (TryGetKey(key, out foundKey))
             {
                return _values[foundKey];
            }
            return null;
        }
        bool IsPrefixed(string text)
         {
            if (string.IsNullOrEmpty(text))
             {
                return false;
            }
            return text.StartsWith(_prefix);
        }
        string StripPrefix(string key)
        {
            if (!IsPrefixed(key))
             {
                return key;
            }
            return key.Substring(_prefix.Length);
        }
        string AddPrefix(string key)
        {
            if (IsPrefixed(key))
             {
                return key;
            }
            return _prefix + key;
        }
        /// <summary>
        /// Tries the key as given, then with the prefix added, then with it stripped. For example,
        /// "Browser" misses and then "-Browser" is found. A null or empty key returns false, and
        /// foundKey is set to the input so the out parameter is always assigned.
        /// </summary>
        bool TryGetKey(string key, out string foundKey)
         {
            if (!string.IsNullOrEmpty(key))
             {
                if (_values.ContainsKey(key))
                 {
                    foundKey = key;
                    return true;
                }
                string prefixedKey = AddPrefix(key);
                if (_values.ContainsKey(prefixedKey))
                 {
                    foundKey = prefixedKey;
                    return true;
                }
                string plainKey = StripPrefix(key);
                if (_values.ContainsKey(plainKey))
                 {
                    foundKey = plainKey;
                    return true;
                }
            }
            foundKey = key;

            return false;
        }
    }
}
