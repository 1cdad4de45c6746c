using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Runs the developer console's commands: the [ConsoleCommand] classes found by the type cache.
    /// A command class has Execute(string[] tokens) and the static Help(command, verbose),
    /// FetchAutocompleteOptions(command, tokens) and optional IsAvailable() and
    /// ShowInHelpAndAutocomplete() (true when absent). Each run makes a new instance and injects
    /// its [Inject] members from the state. "help" lists the commands, "help name" explains one.
    /// </summary>
    public class ConsoleDaemon : MonoBehaviour
    {
        private const string HelpCommand = "help";

        [InjectState] private State _state;

        private readonly List<string> _history = new List<string>();
        private int _historyIndex;

        /// <summary>
        /// Runs one typed line and returns the text to print.
        /// </summary>
        public string ExecuteCommand(string input)
        {
            var tokens = Tokenize(input);
            if (tokens.Length == 0)
            {
                return string.Empty;
            }

            _history.Add(input.Trim());
            _historyIndex = _history.Count;

            var name = tokens[0];
            var args = tokens.Skip(1).ToArray();
            if (name.Equals(HelpCommand, StringComparison.OrdinalIgnoreCase))
            {
                return args.Length == 0 ? ListCommands() : HelpFor(args[0]);
            }

            var type = FindCommand(name);
            if (type == null)
            {
                return $"Unknown command '{name}'. Type '{HelpCommand}' for the list of commands.";
            }

            if (!CallFlag(type, "IsAvailable"))
            {
                return $"Command '{name}' is not available now.";
            }

            try
            {
                var command = Activator.CreateInstance(type);
                _state.Resolve(command);
                return (string)type.GetMethod("Execute").Invoke(command, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return $"Command '{name}' failed: {e.InnerException?.Message}";
            }
        }

        /// <summary>
        /// While the first word is typed, the command names starting with it; after it, the
        /// command's own options (null when it has none).
        /// </summary>
        public List<string> FetchAutocompleteOptions(string input)
        {
            var tokens = Tokenize(input);
            if (tokens.Length == 0 || (tokens.Length == 1 && !input.EndsWith(" ")))
            {
                var prefix = tokens.Length == 0 ? string.Empty : tokens[0];
                return VisibleCommandNames()
                    .Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            var type = FindCommand(tokens[0]);
            if (type == null || !CallFlag(type, "ShowInHelpAndAutocomplete"))
            {
                return null;
            }

            var method = type.GetMethod("FetchAutocompleteOptions", BindingFlags.Public | BindingFlags.Static);
            return (List<string>)method?.Invoke(null, new object[] { tokens[0], tokens.Skip(1).ToArray() });
        }

        public string GetHistory_Previous()
        {
            if (_history.Count == 0)
            {
                return string.Empty;
            }

            _historyIndex = Mathf.Max(_historyIndex - 1, 0);
            return _history[_historyIndex];
        }

        /// <summary>
        /// Empty once past the newest entry.
        /// </summary>
        public string GetHistory_Next()
        {
            _historyIndex = Mathf.Min(_historyIndex + 1, _history.Count);
            return _historyIndex < _history.Count ? _history[_historyIndex] : string.Empty;
        }

        /// <summary>
        /// Text printed by commands goes to the console output as given.
        /// </summary>
        public string PrintText(string text)
        {
            return text;
        }

        private static string[] Tokenize(string input)
        {
            return (input ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static Type FindCommand(string name)
        {
            foreach (var pair in TypeCache.ConsoleCommands)
            {
                if (pair.Value.Names.Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)))
                {
                    return pair.Key;
                }
            }

            return null;
        }

        private static IEnumerable<string> VisibleCommandNames()
        {
            return TypeCache.ConsoleCommands
                .Where(pair => CallFlag(pair.Key, "ShowInHelpAndAutocomplete") && CallFlag(pair.Key, "IsAvailable"))
                .SelectMany(pair => pair.Value.Names)
                .Append(HelpCommand)
                .OrderBy(n => n, StringComparer.Ordinal);
        }

        private static string ListCommands()
        {
            var lines = new List<string> { "Commands:" };
            foreach (var name in VisibleCommandNames())
            {
                if (name != HelpCommand)
                {
                    lines.Add($"    {name}: {CallHelp(FindCommand(name), name, false)}");
                }
            }

            return string.Join(Environment.NewLine, lines);
        }

        private static string HelpFor(string name)
        {
            var type = FindCommand(name);
            return type == null ? $"Unknown command '{name}'." : CallHelp(type, name, true);
        }

        private static string CallHelp(Type type, string name, bool verbose)
        {
            var method = type.GetMethod("Help", BindingFlags.Public | BindingFlags.Static);
            return method == null ? string.Empty : (string)method.Invoke(null, new object[] { name, verbose });
        }

        private static bool CallFlag(Type type, string methodName)
        {
            var method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            return method == null || (bool)method.Invoke(null, null);
        }
    }
}
