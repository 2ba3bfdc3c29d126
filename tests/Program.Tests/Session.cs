using System;
using System.IO;
using System.Linq;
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

        public void Dispose() {
            Console.SetOut(console);
        }
    }
}
