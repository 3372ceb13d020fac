using System.Reflection;
using UnityEngine;
using Xunit;

// Battles, magic and the end of turn on the chess board, played with the keys and pads.
// Board (x, y): x 0 is the left side's back rank, y the row from the top; the cursor starts a turn on the king.
public class BattleTests
{
    private static Game Chess()
    {
        var game = new Game("MainMenu");
        game.Type("LeftControl", "LeftControl", "wait 3");   // Chess, 2 Players
        return game;
    }

    // The board's private squares, to read a piece or set up a position.
    private static ArenaPlayer[,] Squares()
    {
        // GetField gives null for a renamed field, so a rename fails only at run time, with a
        // NullReferenceException.
        return (ArenaPlayer[,])typeof(Board).GetField("pieces", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.One<Board>());
    }

    /// <summary>
    /// The topmost object's name tells where a piece is: Arena, Table or a kill counter such as
    /// "Right kills".
    /// </summary>
    private static string Root(ArenaPlayer piece)
    {
        var t = piece.transform;
        while (t.parent)
            t = t.parent;
        return t.name;
    }

    private static bool OnTile(ArenaPlayer piece, int x, int y)
    {
        return Vector3.Distance(Host.Find("Tile " + x + "," + y).transform.position, piece.transform.position) < 0.01f;
    }

    [Fact]
    public void CaptureIsFoughtInTheArenaWinnerTakesTheTileLoserGoesToKillCounter()
    {
        using (var game = Chess())
        {
            var squares = Squares();
            var pawn = squares[1, 3];
            // Only the array changes; no transform moves.
            var enemy = squares[2, 4] = squares[6, 4];   // a right pawn in reach of the left pawn's diagonal
            squares[6, 4] = null;
            // D to the pawn at (1,3), pick it up, D S to (2,4), drop it on the enemy.
            game.Type("D", "LeftControl", "D S", "LeftControl", "wait 0.5");
            Assert.Contains("Help: prepare for battle", game.Screen.ToString());
            Assert.Equal("Arena", Root(pawn));
            Assert.Equal(new Vector3(-3, 0, 0), pawn.transform.localPosition);
            Assert.Equal(new Vector3(3, 0, 0), enemy.transform.localPosition);
            Assert.Equal(new Vector3(0, -20, -10), Camera.main.transform.position);

            // the left pawn walks up to the right one and strikes it with the right stick
            game.Type("PAD 0 AXIS 0 1 PAD 0 AXIS 3 1 wait 2", "PAD 0 AXIS 0 0 wait 3", "PAD 0 AXIS 3 0 wait 3");
            Assert.Equal("Right kills", Root(enemy));
            Assert.Same(pawn, squares[2, 4]);
            Assert.True(OnTile(pawn, 2, 4));
            // A won duel gives 5 xp; the heal test shows a heal gives the healer 1.
            Assert.Equal(5, pawn.Xp);
            Assert.Equal(new Vector3(0, 0, -10), Camera.main.transform.position);
        }
    }

    [Fact]
    public void HealFromTheMenuRestoresAWarriorAndSpendsOneCount()
    {
        using (var game = Chess())
        {
            var squares = Squares();
            var bishop = squares[0, 2];
            var pawn = squares[1, 2];
            pawn.SetHp(3, false);
            // W to the bishop (0,2), open its menu, S to Heal, choose, D to the pawn (1,2),
            // confirm.
            game.Type("W", "LeftControl", "S", "LeftControl", "D", "LeftControl", "wait 4");
            var screen = game.Screen.ToString();
            Assert.Contains("Tile(Clone): Move\nTile(Clone): Heal x2\nTile(Clone): Boost x1\nTile(Clone): Cancel", screen);
            Assert.Contains("Help: fully restore life of the Pawn", screen);
            Assert.Contains("Help: The Pawn has been healed", screen);
            Assert.Equal(pawn.MaxHp, pawn.Hp);
            Assert.Equal(1, bishop.MagicCount[0]);
            Assert.Equal(1, bishop.Xp);
        }
    }

    [Fact]
    public void CursedKingDiesAtTheEndOfTurnAndTheGameEnds()
    {
        using (var game = Chess())
        {
            var king = Squares()[7, 3];
            king.SetHp(2, false);
            // S to the queen (0,4), menu, S S S to Curse, then D×7 W reaches the right king at
            // (7,3).
            game.Type("S", "LeftControl", "S S S", "LeftControl", "D D D D D D D W", "LeftControl", "wait 3");
            var screen = game.Screen.ToString();
            Assert.Contains("Help: The King is cursed", screen);
            Assert.Contains("Help: The King has been destroyed", screen);
            Assert.Equal("Right kills", Root(king));
            game.Type("wait 6");
            Assert.DoesNotContain(Host.FindAll<ArenaPlayer>(), p => Root(p) == "Table");
        }
    }

    [Fact]
    public void FallenWarriorRestsAtFullHealthAndIsRevivedNoHigherThanMaxHp()
    {
        using (var game = Chess())
        {
            var squares = Squares();
            var pawn = squares[1, 3];
            var king = squares[0, 3];
            squares[2, 4] = squares[6, 4];
            squares[6, 4] = null;
            game.Type("D", "LeftControl", "D S", "LeftControl", "wait 0.5");
            // this time the right pawn walks up and wins
            game.Type("PAD 1 AXIS 0 -1 PAD 1 AXIS 3 -1 wait 2", "PAD 1 AXIS 0 0 wait 3", "PAD 1 AXIS 3 0 wait 3");
            Assert.Equal("Left kills", Root(pawn));
            Assert.Equal(pawn.MaxHp, pawn.Hp);

            // This hands the turn back to the left side.
            game.Type("LeftArrow", "RightControl", "LeftArrow", "RightControl", "wait 4");   // the right side moves a pawn
            game.Type("LeftControl", "S", "LeftControl", "D", "LeftControl", "wait 4");   // the king revives the pawn
            Assert.Contains("Tile(Clone): Revive x1", game.Screen.ToString());
            // Revive puts the pawn back on (1,3), the tile it fell from.
            Assert.Same(pawn, squares[1, 3]);
            Assert.True(OnTile(pawn, 1, 3));
            Assert.Equal(pawn.MaxHp, pawn.Hp);
            Assert.DoesNotContain(king.Magic, m => m.Id == ArenaPlayer.MAGIC.Revive);
        }
    }

    [Fact]
    public void MoveChosenAfterAnEmptyKillCounterPickStillMovesThePiece()
    {
        using (var game = Chess())
        {
            var squares = Squares();
            var king = squares[0, 3];
            // The array entry is cleared too; destroying the object does not change the array.
            Object.Destroy(squares[1, 3].gameObject);   // room for the king to step
            squares[1, 3] = null;
            // Revive with no fallen warrior: the empty slot gives the menu back; then Move, one step right
            game.Type("LeftControl", "S", "LeftControl", "LeftControl", "LeftControl", "D", "LeftControl", "wait 4");
            // No revive happened, so Revive is still offered.
            Assert.Contains(king.Magic, m => m.Id == ArenaPlayer.MAGIC.Revive);
            Assert.Same(king, squares[1, 3]);
            Assert.Null(squares[0, 3]);
        }
    }

    [Fact]
    public void BoostPromotesAlongUpgradePathAndTheUsedUpPowerLeavesTheMenu()
    {
        using (var game = Chess())
        {
            var squares = Squares();
            // W to the bishop, menu, S S to Boost, choose, D to the pawn (1,2), confirm.
            game.Type("W", "LeftControl", "S S", "LeftControl", "D", "LeftControl", "wait 5");
            Assert.Contains("Help: The Pawn has been promoted", game.Screen.ToString());
            Assert.Equal("Knight", squares[1, 2].PieceName);
            Assert.True(squares[1, 2].Left);
            Assert.True(OnTile(squares[1, 2], 1, 2));

            game.Type("LeftArrow", "RightControl", "LeftArrow", "RightControl", "wait 4");   // the right side moves a pawn
            // Only output after this point is checked, so the first menu, which listed Boost, does
            // not count.
            var before = game.Screen.ToString().Length;
            game.Type("W", "LeftControl");
            var menu = game.Screen.ToString().Substring(before);
            Assert.Contains("Tile(Clone): Move\nTile(Clone): Heal x2\nTile(Clone): Cancel", menu);
            Assert.DoesNotContain("Boost", menu);
        }
    }

    [Fact]
    public void PawnReachingTheLastRankBecomesAQueen()
    {
        using (var game = Chess())
        {
            var squares = Squares();
            // Clears the right rook (7,0) and pawn (6,0) so the moved pawn can reach (7,0).
            Object.Destroy(squares[7, 0].gameObject);
            Object.Destroy(squares[6, 0].gameObject);
            squares[7, 0] = null;
            squares[6, 0] = squares[1, 0];   // a left pawn one step from the right side's back rank
            squares[1, 0] = null;
            // From the king (0,3), D×6 W×3 reaches (6,0); pick up, D to (7,0), drop.
            game.Type("D D D D D D W W W", "LeftControl", "D", "LeftControl", "wait 5");
            Assert.Contains("Help: The Pawn has been promoted", game.Screen.ToString());
            Assert.Equal("Queen", squares[7, 0].PieceName);
            Assert.True(squares[7, 0].Left);
            Assert.True(OnTile(squares[7, 0], 7, 0));
        }
    }
}
