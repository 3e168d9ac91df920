using System.Collections;
using RensaLio;

namespace Renriro2.Tests;

public class BoardTests
{
    [Fact]
    public void HandshakeOptionsReadyAndDebug()
    {
        using var engine = new Engine();
        var lines = engine.Send("uci").ReadUntil("uciok");
        // The version in the id line must be updated together with the engine's own name string.
        Assert.Contains("id name Renriro2 v0.09", lines);
        foreach (string name in new[] { "Hash", "Pawn Hash", "Clear Hash", "Clear Pawn Hash", "Ponder", "OwnBook", "Book File", "MultiPV", "UCI_ShowRefutations", "Skill", "Gather Statistics" })
            Assert.Contains(lines, l => l.StartsWith("option name " + name + " type "));
        engine.Send("isready").Expect("readyok");
        // An unknown leading token is skipped and the rest of the line is still handled.
        engine.Send("xyz isready").Expect("readyok");
        engine.Send("debug on", "isready");
        // With debug on, the engine echoes the command as an info string just before readyok.
        Assert.Equal("info string isready", engine.ReadUntil("readyok")[^2]);
        // The log is written to the working directory, which is this engine's own folder.
        Assert.Contains("isready", File.ReadAllText(Path.Combine(engine.Folder, "Renriro2.log")));
        engine.Send("setoption name Gather Statistics value true").Expect("info string Statistics is ON");
        engine.Send("quit");
        Assert.True(engine.Exited(10000));
    }

    [Theory]
    [InlineData("startpos", 4, 197281)]
    [InlineData("fen r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1", 3, 97862)]
    [InlineData("fen 8/2p5/3p4/KP5r/1R3p1k/8/4P1P1/8 w - - 0 1", 4, 43238)]
    [InlineData("fen r3k2r/Pppp1ppp/1b3nbN/nP6/BBP1P3/q4N2/Pp1P2PP/R2Q1RK1 w kq - 0 1", 3, 9467)]
    [InlineData("fen rnbq1k1r/pp1Pbppp/2p5/8/2B5/8/PPP1NnPP/RNBQK2R w KQ - 1 8", 3, 62379)]
    public void PerftCountsTheReferencePositions(string position, int depth, long count)
    {
        using var engine = new Engine();
        engine.Send("isready", "position " + position, "perft " + depth);
        // The space after the count stops a longer number from passing as a prefix. For example,
        // 1972810 would not match "197281 ".
        Assert.StartsWith("Perft " + depth + " - " + count + " ", engine.Expect("Perft"));
    }

    [Fact]
    public void DivideAfterMovesCountsEachRootMove()
    {
        using var engine = new Engine();
        // 1.e4 e5 2.Nf3: black has 29 moves
        var lines = engine.Send("position startpos moves e2e4 e7e5 g1f3", "divide 2").ReadUntil("Divide");
        // Every line but the closing Divide summary is one root move.
        Assert.Equal(29, lines.Count - 1);
        Assert.Contains("b8c6 27", lines);
        // The total in the summary must equal the sum of the per-move counts.
        Assert.StartsWith("Divide 2 - " + lines.Take(29).Sum(l => long.Parse(l.Split(' ')[1])) + " ", lines[^1]);
    }

    private static Searcher NewSearcher() => new Searcher(640, new Options());

    [Fact]
    public void MovesWithCastlingEnPassantAndPromotionGiveTheirEpd()
    {
        var searcher = NewSearcher();
        // Castling moves the rook as well and clears both rights of that side. EPD carries no move
        // counters.
        Assert.Equal("r3k2r/8/8/8/8/8/8/R4RK1 b kq -", searcher.CRAAAPFindFenAfterMove("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1", "e1g1"));
        Assert.Equal("2kr3r/8/8/8/8/8/8/R3K2R w KQ -", searcher.CRAAAPFindFenAfterMove("r3k2r/8/8/8/8/8/8/R3K2R b KQkq - 0 1", "e8c8"));
        // This covers a double push, an en passant capture of it, and an underpromotion to a
        // knight, all in one line.
        searcher.UCI_Position("position fen 4k3/1P6/8/8/3p4/8/4P3/4K3 w - - 0 1 moves e2e4 d4e3 b7b8n");
        Assert.Equal("1N2k3/8/8/8/8/4p3/8/4K3 b - -", searcher.Root.ToEpd());
        var moves = new ArrayList();
        var epds = new ArrayList();
        searcher.CRAAAPFindLegalMoves(moves, epds);
        Assert.Equal(5, moves.Count);
        Assert.Equal("1N1k4/8/8/8/8/4p3/8/4K3 w - -", epds[moves.IndexOf("e8d8")]);
    }

    [Fact]
    public void CastlingThroughCheckAndEnPassantExposingTheKingAreRefused()
    {
        var searcher = NewSearcher();
        var moves = new ArrayList();
        // the rook on f8 covers f1: no O-O, O-O-O is fine
        searcher.UCI_Position("position fen 5r2/8/8/8/8/8/8/R3K2R w KQ - 0 1");
        searcher.CRAAAPFindLegalMoves(moves, new ArrayList());
        Assert.DoesNotContain("e1g1", moves.Cast<string>());
        Assert.Contains("e1c1", moves.Cast<string>());
        // exd6 e.p. would open the fifth rank to the rook on h5
        moves.Clear();
        searcher.UCI_Position("position fen 8/8/8/K2pP2r/8/8/8/7k w - d6 0 1");
        searcher.CRAAAPFindLegalMoves(moves, new ArrayList());
        Assert.DoesNotContain("e5d6", moves.Cast<string>());
        Assert.Contains("e5e6", moves.Cast<string>());
    }

    [Fact]
    public void ZobristKeyAfterMovesEqualsTheKeyFromFen()
    {
        var searcher = NewSearcher();
        // The line includes an en passant capture, castling and a double push that leaves e6. The
        // key updated move by move must match one built fresh from the FEN.
        searcher.UCI_Position("position startpos moves e2e4 d7d5 e4d5 g8f6 g1f3 c7c5 d5c6 b8c6 f1b5 c8d7 e1g1 e7e5");
        ulong played = searcher.Root.ZobristKey;
        string epd = searcher.Root.ToEpd();
        Assert.Equal("r2qkb1r/pp1b1ppp/2n2n2/1B2p3/8/5N2/PPPP1PPP/RNBQ1RK1 w kq e6", epd);
        // The EPD lacks move counters, so they are added to make a full FEN.
        searcher.UCI_Position("position fen " + epd + " 0 7");
        Assert.Equal(played, searcher.Root.ZobristKey);
    }
}
