using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Player;
using Xunit;

// The engine stand-in is one scene for the whole process, so games are played one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests {

    /// <summary>A game played through Player's commands, as a user types them, with what it writes.</summary>
    internal sealed class Session : IDisposable {

        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;

        internal Session(string game) {
            Console.SetOut(output);
            host = new Host(game);
        }

        internal bool Over => host.Over;

        internal string Output => output.ToString();

        /// <summary>What the last "cerinta: …" line, a voice's request, asks.</summary>
        internal string Request => Regex.Matches(Output, "cerinta: (.*)").Last().Groups[1].Value;

        /// <summary>Runs the command and returns what it wrote.</summary>
        internal string Run(string command) {
            int start = output.GetStringBuilder().Length;
            host.Execute(command);
            return output.ToString().Substring(start);
        }

        /// <summary>The paths that show lists.</summary>
        internal string[] Show() {
            return Run("show").Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split("  ")[0]).ToArray();
        }

        /// <summary>The position that show prints on its line.</summary>
        internal static (float x, float y) Position(string line) {
            Match match = Regex.Match(line, @"\((-?[\d.]+), (-?[\d.]+)\)");
            return (float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        public void Dispose() {
            Console.SetOut(console);
        }
    }
}
