using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The chess board and the chess AI. Board (x, y): x 0 the left side's back rank, y the row from the top.
public class BoardTests
{
    // A chess game started from the main menu: players "" for 2, "S" for 1 (right AI), "S S" for 0.
    private static Game Chess(string players = "")
    {
        var game = new Game("MainMenu");
        GameSettings.Allow0 = true;
        game.Type("LeftControl", players + " LeftControl", "wait 3");
        return game;
    }

    private static TileSet Tiles { get { return Game.One<TileSet>(); } }

    private static string Help()
    {
        return Host.Find("Help").GetComponent<HelpText>().text;
    }

    // The board tile at a world position (pieces may lag a little behind the floating table).
    private static Vector2Int Cell(Vector3 position)
    {
        for (var x = 0; x < 8; x++)
            for (var y = 0; y < 8; y++)
                if (Vector3.Distance(Tiles.GetPosition(x, y), position) < 0.1f)
                    return new Vector2Int(x, y);
        return new Vector2Int(-1, -1);
    }

    private static Vector2Int Cursor()
    {
        // The cursor is the TileSet child named "Cursor"; its world position is mapped back to a
        // tile.
        return Cell(Tiles.transform.Cast<Transform>().First(t => t.name == "Cursor").position);
    }

    // The highlighted board tiles, "x,y" sorted.
    private static string Lit()
    {
        // A tile is lit when its line starts white; "Tile 2,3" gives "2,3". "Tile(Clone)" names
        // lack the space and are skipped.
        return Sorted(Host.FindAll<Tile>().Where(t => t.name.StartsWith("Tile ") && t.GetComponent<LineRenderer>().startColor == Color.white)
            .Select(t => t.name.Substring(5)));
    }

    private static string Sorted(IEnumerable<string> cells)
    {
        // Plain string order works because every coordinate is one digit, 0 to 7.
        return string.Join(" ", cells.OrderBy(c => c));
    }

    // Board's private squares and its move rule, where nothing public shows them.
    private static ArenaPlayer[,] Squares()
    {
        return (ArenaPlayer[,])typeof(Board).GetField("pieces", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.One<Board>());
    }

    private static string Moves(int x, int y)
    {
        // GetMethod gives null for a renamed method, so this fails only at run time.
        var valid = (List<Vector2Int>)typeof(Board).GetMethod("getValidPlacement", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Game.One<Board>(), new object[] { Squares()[x, y], x, y, false });
        return Sorted(valid.Select(v => v.x + "," + v.y));
    }

    // Runs until the condition holds (at most the given game time), watching whose turn starts.
    private static List<bool> Until(Func<List<bool>, bool> done, float seconds)
    {
        var turns = new List<bool>();
        Board.TurnHandler handler = (left, king) => turns.Add(left);
        // OnTurn is static; the handler is removed in finally so later tests don't keep filling
        // this list.
        Board.OnTurn += handler;
        try
        {
            // The condition is checked before each half-second step: 20 seconds is at most 40
            // runs.
            for (var t = 0f; t < seconds && !done(turns); t += 0.5f)
                Host.Run(0.5f);
        }
        finally
        {
            Board.OnTurn -= handler;
        }
        return turns;
    }

    [Fact]
    public void PawnPickedUpWithKeysMovesAndTurnPassesToRightKing()
    {
        using (var game = Chess())
        {
            Assert.Equal(new Vector2Int(0, 3), Cursor());
            var pawn = Squares()[1, 3];
            game.Type("D", "LeftControl");
            Assert.Contains("Left piece: Pawn", game.Screen.ToString());
            Assert.Equal("select a tile to move the Pawn", Help());
            Assert.Equal("2,3 3,3", Lit());

            // D D from (1,3) to (3,3), the two-step first move.
            game.Type("D D", "LeftControl", "wait 3");
            Assert.Equal(new Vector2Int(3, 3), Cell(pawn.transform.position));
            Assert.Equal("", Lit());
            Assert.Equal(2, Tiles.GetComponent<TileSelection>().ActiveController);
            Assert.Equal(new Vector2Int(7, 3), Cursor());
            Assert.Contains("Right piece: King", game.Screen.ToString());

            game.Type("LeftArrow", "RightControl");   // the right player's keys now pick up its pawn
            // The right pawn at (6,3) moves toward x 0: 5,3 and 4,3.
            Assert.Equal("4,3 5,3", Lit());
        }
    }

    [Fact]
    public void CursorWrapsAtEdgesAndMovesOneTilePerPush()
    {
        using (var game = Chess())
        {
            // From (0,3), A wraps x to 7; W×4 goes 3, 2, 1, 0, 7; D and S wrap both back to 0.
            game.Type("A");
            Assert.Equal(new Vector2Int(7, 3), Cursor());
            game.Type("W W W W");
            Assert.Equal(new Vector2Int(7, 7), Cursor());
            game.Type("D S");
            Assert.Equal(new Vector2Int(0, 0), Cursor());

            Host.Press(KeyCode.D);   // a held key and a held pad axis move once each
            Host.Run(1);
            Host.Release(KeyCode.D);
            // From (0,0), the held D gives one step, to (1,0); the four axis values add two rows
            // in all, reaching (1,2).
            game.Type("PAD 0 AXIS 1 1", "wait 1", "PAD 0 AXIS 1 0.3", "PAD 0 AXIS 1 0.9", "PAD 0 AXIS 1 0");
            Assert.Equal(new Vector2Int(1, 2), Cursor());
        }
    }

    [Fact]
    public void PowerMenuOpensWithoutChoosingCancelAndSwapKeepTheTurn()
    {
        using (var game = Chess())
        {
            game.Type("LeftControl");   // the king has powers: the same press must not choose Move
            Assert.Equal("MOVE King", Help());
            // King menu: Move, Revive, Bless, Cancel.
            game.Type("S");
            Assert.Equal("place a fallen warrior back on the board", Help());
            game.Type("S S");
            Assert.Equal("cancel action", Help());
            var first = Squares()[1, 3];
            // Cancel, then D to the pawn (1,3) and pick it up: still the left side's turn.
            game.Type("LeftControl", "D", "LeftControl");
            Assert.Equal("2,3 3,3", Lit());

            // S to the pawn at (1,4); the first pawn stays on (1,3).
            game.Type("S", "LeftControl");   // another own piece: swap to it
            Assert.Equal("2,4 3,4", Lit());
            Assert.Equal(new Vector2Int(1, 3), Cell(first.transform.position));

            game.Type("LeftControl", "wait 2");   // its own tile: put back, still the left side's turn
            Assert.Equal("", Lit());
            Assert.Equal(1, Tiles.GetComponent<TileSelection>().ActiveController);
            game.Type("LeftControl");
            Assert.Equal("2,4 3,4", Lit());
        }
    }

    [Fact]
    public void PawnStepsTwoFirstThenOneAndTakesOnlyDiagonally()
    {
        using (var game = Chess())
        {
            var p = Squares();
            Assert.Equal("2,3 3,3", Moves(1, 3));
            Assert.Equal("4,4 5,4", Moves(6, 4));   // the right side's pawns go the other way

            // Only the array is rewritten, so one piece can be listed on two squares here.
            p[2, 4] = p[6, 0];   // enemy diagonally ahead: taken
            p[2, 2] = p[0, 1];   // own piece diagonally ahead: not
            p[3, 3] = p[6, 1];   // blocks the second step
            Assert.Equal("2,3 2,4", Moves(1, 3));
            p[2, 3] = p[6, 2];   // enemy straight ahead: blocks, not taken
            Assert.Equal("2,4", Moves(1, 3));

            p[2, 3] = p[3, 3] = null;
            // After Moved() there is no two-step: straight 2,3 and the capture 2,4.
            p[1, 3].Moved();
            Assert.Equal("2,3 2,4", Moves(1, 3));
        }
    }

    [Fact]
    public void KnightJumpsAndBishopRookQueenKingStopAtPieces()
    {
        using (var game = Chess())
        {
            var p = Squares();
            // The knight at (0,1) jumps the pawns; the bishop (0,2) and queen (0,4) are shut in.
            Assert.Equal("2,0 2,2", Moves(0, 1));   // over the pawns, not onto its own
            Assert.Equal("5,5 5,7", Moves(7, 6));
            Assert.Equal("", Moves(0, 2));
            Assert.Equal("", Moves(0, 4));

            var pieces = new[] { p[0, 0], p[0, 2], p[0, 4], p[0, 3] };
            var (own, own2, enemy, enemy2) = (p[1, 0], p[1, 1], p[6, 0], p[6, 1]);
            Array.Clear(p);
            p[3, 5] = own;
            p[4, 4] = own2;
            p[5, 3] = enemy;
            p[2, 2] = enemy2;
            // From (3,3): up to 3,0; down stops before own 3,5; left to 0,3; right takes enemy 5,3
            // and stops.
            const string rook = "0,3 1,3 2,3 3,0 3,1 3,2 3,4 4,3 5,3";
            // Diagonals: takes enemy 2,2, stops before own 4,4, runs to 0,6 and 6,0.
            const string bishop = "0,6 1,5 2,2 2,4 4,2 5,1 6,0";
            // The queen is the union of both; the king gets all eight neighbours except own 4,4.
            var expected = new[] { rook, bishop, Sorted((rook + " " + bishop).Split(' ')), "2,2 2,3 2,4 3,2 3,4 4,2 4,3" };
            for (var i = 0; i < pieces.Length; i++)
            {
                p[3, 3] = pieces[i];
                Assert.Equal(expected[i], Moves(3, 3));
            }
        }
    }

    [Fact]
    public void CastlingKingStepsTwoAndRookJumpsBesideIt()
    {
        using (var game = Chess())
        {
            var p = Squares();
            // Empties the squares between each king and one rook: left knight and bishop; right
            // queen, bishop and knight.
            foreach (var (x, y) in new[] { (0, 1), (0, 2), (7, 4), (7, 5), (7, 6) })
            {
                UnityEngine.Object.Destroy(p[x, y].gameObject);
                p[x, y] = null;
            }
            var (leftKing, leftRook, rightKing, rightRook) = (p[0, 3], p[0, 0], p[7, 3], p[7, 7]);

            // The king at (0,3) goes up two to (0,1); its rook jumps from (0,0) to (0,2).
            game.Type("LeftControl", "LeftControl", "W W", "LeftControl", "wait 4");   // menu: Move; two tiles up
            Assert.Equal(new Vector2Int(0, 1), Cell(leftKing.transform.position));
            Assert.Equal(new Vector2Int(0, 2), Cell(leftRook.transform.position));

            // The right king at (7,3) goes down two to (7,5); its rook goes from (7,7) to (7,4).
            game.Type("RightControl", "RightControl", "DownArrow DownArrow", "RightControl", "wait 4");
            Assert.Equal(new Vector2Int(7, 5), Cell(rightKing.transform.position));
            Assert.Equal(new Vector2Int(7, 4), Cell(rightRook.transform.position));
        }
    }

    [Fact]
    public void AISideMovesAfterThePlayerAndWithAIBattlesFightsThePlayersDuel()
    {
        using (var game = Chess("S"))
        {
            GameSettings.AIBattles = true;
            ArenaPlayer fighter = null;
            Board.BattleHandler battle = (a, b) => fighter = a.Left ? a : b;
            Board.OnBattle += battle;
            try
            {
                // D D takes the pawn to (3,3).
                game.Type("D", "LeftControl", "D D", "LeftControl");   // the AI answers with a capture
                Until(t => fighter != null, 20);
                Assert.NotNull(fighter);
                var start = fighter.transform.localPosition;
                Host.Run(1.5f);
                Assert.NotEqual(start, fighter.transform.localPosition);   // the AI steers the player's piece
            }
            finally
            {
                Board.OnBattle -= battle;
            }
            Assert.Equal(new[] { true }, Until(t => t.Count > 0, 60));   // back to the player
            Assert.False(ChessInput.LeftAI);
            Assert.Equal(new Vector2Int(0, 3), Cursor());
        }
    }

    [Fact]
    public void AIProposesBoostsOnlyForOtherPiecesThanTheBooster()
    {
        using (var game = Chess())
        {
            var boosts = new List<Board.AIMove>();
            var squares = Squares();
            for (var x = 0; x < 8; x++)
                for (var y = 0; y < 8; y++)
                    if (squares[x, y])
                        boosts.AddRange(((List<Board.AIMove>)typeof(Board).GetMethod("getAIMoveMagic", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(Game.One<Board>(), new object[] { squares[x, y], x, y })).Where(m => m.magic == ArenaPlayer.MAGIC.Boost));
            Assert.NotEmpty(boosts);
            Assert.DoesNotContain(boosts, m => m.move == m.from);   // pressing its own square cancels, and the AI has no way back
        }
    }

    [Fact]
    public void TwoAISidesTakeTurnsMovingByThemselves()
    {
        using (var game = Chess("S S"))
        {
            var turns = Until(t => t.Count >= 4, 90);
            // The left side's first turn starts before the handler is added, so the first turn
            // recorded is the right side's (false).
            Assert.Equal(new[] { false, true, false, true }, turns);   // each AI move logged as "score> piece power from to"
            // The pattern matches a line such as "-4> Knight Move (".
            Assert.True(4 <= game.Log.Split('\n').Count(l => Regex.IsMatch(l, @"^-?\d+> \w+ \w+ \(")));
        }
    }

    [Fact]
    public void TimerRunningOutPassesTheTurnOnceAndLeavesTheBoardWorking()
    {
        using (var game = Chess())
        {
            var turns = new List<bool>();
            Board.TurnHandler handler = (left, king) => turns.Add(left);
            Board.OnTurn += handler;
            Board.timed = true;
            try
            {
                // a duel that outlasts the timer: the turn passes once, when it is over
                var squares = Squares();
                squares[2, 4] = squares[6, 4];
                squares[6, 4] = null;
                game.Type("D", "LeftControl", "D S", "LeftControl", "wait 21");
                game.Type("PAD 0 AXIS 0 1 PAD 0 AXIS 3 1 wait 2", "PAD 0 AXIS 0 0 wait 3", "PAD 0 AXIS 3 0 wait 3");
                Until(t => turns.Count > 0, 10);
                Assert.Equal(new[] { false }, turns);

                // the right king's Bless, used with less than a second left
                game.Type("RightControl", "DownArrow DownArrow", "RightControl", "LeftArrow", "wait 14.5 RightControl", "wait 3");
                Assert.Equal(new[] { false, true }, turns);

                game.Type("LeftControl", "wait 21");   // the time runs out with the left king's menu open
                game.Type("LeftArrow", "RightControl");
                Assert.Equal("select a tile to move the Pawn", Help());

                // From (6,3), RightArrow DownArrow reaches the right queen (7,4); DownArrow×3
                // picks Curse.
                game.Type("RightArrow DownArrow", "RightControl", "DownArrow DownArrow DownArrow", "RightControl", "wait 21");   // and with the right queen's Curse chosen
                Assert.Equal("", Lit());
                game.Type("D W", "LeftControl");
                Assert.Equal("select a tile to move the Pawn", Help());
                Assert.Equal(new[] { false, true, false, true }, turns);
                Assert.DoesNotContain("Exception", game.Log);
            }
            finally
            {
                Board.timed = false;
                Board.OnTurn -= handler;
            }
        }
    }
}
