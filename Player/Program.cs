using System;

namespace Player {

    public static class Program {

        /// <summary>Plays the game named by the argument on the commands read from standard input, one a
        /// line, until the game is over or the input ends.</summary>
        public static int Main(string[] args) {
            if (args.Length != 1 || !Host.Games.ContainsKey(args[0])) {
                Console.WriteLine("unknown game: " + string.Join(" ", args));
                Console.WriteLine("games: " + string.Join(", ", Host.Games.Keys));
                return 1;
            }
            Host host = new Host(args[0]);
            string line;
            while (!host.Over && (line = Console.ReadLine()) != null) {
                host.Execute(line);
            }
            return 0;
        }
    }
}
