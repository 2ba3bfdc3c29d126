using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap6Game4Tests {

        private const int E = Cap6Game4Board.Empty, H = Cap6Game4Board.Honey;

        [Fact]
        public void SwappingTilesThatClearTheWayUnderTheHoneyFillsTheJarAndWins() {
            using Session game = new Session("Cap6Game4");
            for (int move = 0; move < 300 && !game.Over; move++) {
                Cap6Game4Board board = Shown(game);
                int honey = board.Cells.Cast<int>().ToList().LastIndexOf(H);
                if (honey >= 30) {
                    // The honey has reached the bottom row and leaves for the jar.
                    game.Run("wait 1");
                    continue;
                }
                // With no honey on the board, any line that pops brings new tiles and, in time, the next honey;
                // after the last drop has left, taps are ignored until the jar is full.
                (int first, int second) = BestSwap(board);
                game.Run("click Cap6Game4/grid/grid[" + first / 6 + "][" + first % 6 + "]");
                string swapped = game.Run("click Cap6Game4/grid/grid[" + second / 6 + "][" + second % 6 + "]") + game.Run("wait 0.5");
                Assert.True(honey < 0 || swapped.Contains("sound popFX"));
                game.Run("wait 1");
            }
            Assert.Equal(4, Regex.Matches(game.Output, "sound goodFX").Count);
            Assert.Contains("game over: 1", game.Output);
        }

        [Fact]
        public void FillPaintsEveryCellWithNoReadyMatchAndAMoveLeft() {
            for (int run = 0; run < 50; run++) {
                Cap6Game4Board board = new Cap6Game4Board(6, 6, new Random());
                board.Fill();
                Assert.All(board.Cells.Cast<int>(), cell => Assert.InRange(cell, 0, 3));
                Assert.Empty(board.FindMatches());
                Assert.True(board.HasMove());
            }
        }

        [Theory]
        [InlineData("000|121", new[] { 0, 1, 2 })]
        [InlineData("01|01|02", new[] { 0, 2, 4 })]
        [InlineData("101|000|101", new[] { 1, 3, 4, 5, 7 })]
        [InlineData("21111", new[] { 1, 2, 3, 4 })]
        [InlineData("HHH|...", new int[0])]
        public void FindMatchesGivesTheCellsOfRowAndColumnRunsOfThreeOrMoreColours(string layout, int[] expected) {
            Assert.Equal(expected, Board(layout).FindMatches());
        }

        [Fact]
        public void CanSwapTakesNeighboursOnlyAndNoEqualOrEmptyCells() {
            Cap6Game4Board board = Board("001|0H1|11.");
            int[,] before = (int[,])board.Cells.Clone();
            Assert.False(board.CanSwap(2, 3));
            Assert.False(board.CanSwap(-1, 0));
            Assert.False(board.CanSwap(8, 9));
            Assert.False(board.CanSwap(2, 5));
            Assert.False(board.CanSwap(5, 8));
            Assert.Equal(before, board.Cells);
        }

        [Fact]
        public void CanSwapNeedsAMatchOfSettledCellsAndHoneyMayMakeOne() {
            Cap6Game4Board board = Board("0H0|101");
            Assert.True(board.CanSwap(1, 4));
            Assert.False(board.CanSwap(3, 4));
            Assert.False(board.CanSwap(1, 4, cell => cell != 4));
            Assert.False(board.CanSwap(1, 4, cell => cell != 2));
            Assert.Equal(H, board.Cells[0, 1]);
        }

        [Fact]
        public void SwapRefusesCellsOffTheBoard() {
            Cap6Game4Board board = Board("012|120");
            Assert.Throws<ArgumentOutOfRangeException>(() => board.Swap(-1, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => board.Swap(0, 6));
        }

        [Fact]
        public void ShuffleRecoloursAroundHoneyAndHolesWithNoReadyMatchAndAMoveLeft() {
            for (int run = 0; run < 50; run++) {
                Cap6Game4Board board = Board("0000|0H00|00.0|0000|H000");
                board.Shuffle();
                Assert.Equal(H, board.Cells[1, 1]);
                Assert.Equal(H, board.Cells[4, 0]);
                Assert.Equal(E, board.Cells[2, 2]);
                Assert.Empty(board.FindMatches());
                Assert.True(board.HasMove());
            }
        }

        [Fact]
        public void ShuffleBuildsAMoveByHandWhenRecolouringFindsNoneAndFailsWhereNoneCanExist() {
            Cap6Game4Board board = Board("000|.0.", new FirstChoice());
            board.Shuffle();
            Assert.Equal(Board("010|.0.").Cells, board.Cells);
            Assert.True(board.CanSwap(1, 4));
            Assert.Throws<InvalidOperationException>(() => new Cap6Game4Board(1, 3, new Random()).Fill());
        }

        [Fact]
        public void HasMoveLooksForAnySwapThatMakesAMatch() {
            Assert.True(Board("0H0|101").HasMove());
            Assert.False(Board("012|120|201").HasMove());
        }

        /// <summary>A board from rows split by '|': a digit is a colour, H honey and '.' an empty cell.</summary>
        private static Cap6Game4Board Board(string layout, Random random = null) {
            string[] rows = layout.Split('|');
            Cap6Game4Board board = new Cap6Game4Board(rows.Length, rows[0].Length, random ?? new Random());
            for (int row = 0; row < rows.Length; row++) {
                for (int col = 0; col < rows[row].Length; col++) {
                    board.Cells[row, col] = rows[row][col] == 'H' ? H : rows[row][col] == '.' ? E : rows[row][col] - '0';
                }
            }
            return board;
        }

        /// <summary>Always draws the first choice.</summary>
        private sealed class FirstChoice : Random {
            public override int Next(int maxValue) => 0;
        }

        /// <summary>The tiles' sprites by type; a honey tile is a square (patrat) holding a drop.</summary>
        private static readonly string[] Sprites = { "rosu", "albastru", "verde", "mov", "patrat" };

        /// <summary>The tiles resting on the board's cells, as show lists them, once every cell holds one
        /// and no line of three is left to pop (a popping tile shrinks, so show gives its scale).</summary>
        private static Cap6Game4Board Shown(Session game) {
            Cap6Game4Board board = new Cap6Game4Board(6, 6, new Random());
            for (int tries = 0; tries < 20 && !game.Over && (board.Cells.Cast<int>().Contains(E) || board.FindMatches().Count > 0); tries++) {
                game.Run("wait 0.3");
                Dictionary<string, int> cells = new Dictionary<string, int>();
                List<(string at, int type)> tiles = new List<(string, int)>();
                foreach (Match line in Regex.Matches(game.Run("show"), @"^(.+?)  (\(\S+ \S+\))  sprite (.+)$", RegexOptions.Multiline)) {
                    Match cell = Regex.Match(line.Groups[1].Value, @"^Cap6Game4/grid/grid\[(\d)\]\[(\d)\]$");
                    if (cell.Success) {
                        cells[line.Groups[2].Value] = int.Parse(cell.Groups[1].Value) * 6 + int.Parse(cell.Groups[2].Value);
                    } else if (Array.IndexOf(Sprites, line.Groups[3].Value) >= 0) {
                        tiles.Add((line.Groups[2].Value, Array.IndexOf(Sprites, line.Groups[3].Value)));
                    }
                }
                board = new Cap6Game4Board(6, 6, new Random());
                foreach ((string at, int type) in tiles.Where(tile => cells.ContainsKey(tile.at))) {
                    board.Cells[cells[at] / 6, cells[at] % 6] = type;
                }
            }
            return board;
        }

        /// <summary>The swap that best clears the way under the lowest honey or moves it down, ties drawn at
        /// random; honey is never tapped first.</summary>
        private static (int first, int second) BestSwap(Cap6Game4Board board) {
            int honey = board.Cells.Cast<int>().ToList().LastIndexOf(H);
            Random random = new Random();
            (int first, int second, double score) best = (-1, -1, double.MinValue);
            for (int a = 0; a < 36; a++) {
                foreach (int b in new[] { a + 1, a + 6 }.Where(b => board.CanSwap(a, b))) {
                    int moved = a == honey ? b : b == honey ? a : honey;
                    board.Swap(a, b);
                    // A cleared cell under the honey counts most, then one below its row and near its column;
                    // a row the honey goes down counts as much as a cleared cell under it, a step aside a little.
                    double score = board.FindMatches().Sum(cell => cell / 6 <= moved / 6 ? 0 : cell % 6 == moved % 6 ? 100 : 5 - Math.Abs(cell % 6 - moved % 6))
                        + (moved - honey) / 6 * 100 + (moved != honey ? 1 : 0) + random.NextDouble();
                    board.Swap(a, b);
                    if (score > best.score) {
                        best = board.Cells[a / 6, a % 6] == H ? (b, a, score) : (a, b, score);
                    }
                }
            }
            return (best.first, best.second);
        }
    }
}
