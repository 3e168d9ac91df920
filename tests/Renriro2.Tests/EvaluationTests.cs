using RensaLio;

namespace Renriro2.Tests;

public class EvaluationTests
{
    private static int Evaluate(string fen)
    {
        var searcher = new Searcher(640, new Options());
        searcher.UCI_Position("position fen " + fen);
        return searcher.Root.Evaluate();
    }

    // the same position with the colours swapped and the board turned
    private static string Mirror(string fen)
    {
        string[] parts = fen.Split(' ');
        string Swap(string s) => new(s.Select(c => char.IsUpper(c) ? char.ToLower(c) : char.ToUpper(c)).ToArray());
        string pieces = string.Join("/", parts[0].Split('/').Reverse().Select(Swap));
        // After the case swap, the castle rights are put back into KQkq order.
        string castle = parts[2] == "-" ? "-" : new string(Swap(parts[2]).OrderBy(c => "KQkq".IndexOf(c)).ToArray());
        // An en passant square on rank 3 becomes rank 6, and rank 6 becomes rank 3.
        string ep = parts[3] == "-" ? "-" : parts[3][0] + (parts[3][1] == '3' ? "6" : "3");
        return string.Join(" ", pieces, parts[1] == "w" ? "b" : "w", castle, ep);
    }

    [Fact]
    public void TermsMoveTheScoreTheWayTheirTablesSay()
    {
        // a passed pawn on the sixth is worth more than on the third
        Assert.True(Evaluate("4k3/8/P7/8/8/8/8/4K3 w - -") > Evaluate("4k3/8/8/8/8/P7/8/4K3 w - -"));
        // doubled pawns cost
        Assert.True(Evaluate("4k3/pp6/8/8/8/2P5/2P5/4K3 w - -") < Evaluate("4k3/pp6/8/8/8/2P5/1P6/4K3 w - -"));
        // the bishop pair is counted, on top of the bishops' own worth
        int pair = Evaluate("4k3/8/8/8/8/8/8/2B1KB2 w - -");
        // BISHOP_PAIR is static and shared, so it is set back to 50 before anything is asserted.
        // The range allows a difference of one point.
        Evaluation.BISHOP_PAIR = 0;
        int no_pair = Evaluate("4k3/8/8/8/8/8/8/2B1KB2 w - -");
        Evaluation.BISHOP_PAIR = 50;
        Assert.InRange(pair - no_pair, 49, 50);
        // mobility: a free rook beats a boxed-in one
        Assert.True(Evaluate("4k3/ppp5/8/8/8/8/PPP5/R3K3 w - -") < Evaluate("4k3/ppp5/8/8/8/8/PPP5/3RK3 w - -"));
    }

    [Theory]
    [InlineData("r1bqk2r/pp2bppp/2n1pn2/2pp4/3P4/2PBPN2/PP1N1PPP/R1BQK2R w KQkq -")]
    [InlineData("8/5pk1/6p1/3P4/2r5/6PP/5PK1/3R4 b - -")]
    public void ScoreEqualsThatOfTheColourMirroredTwin(string fen)
    {
        // The score is taken from the side to move, so the mirrored twin with the other side to
        // move must score exactly the same.
        Assert.Equal(Evaluate(fen), Evaluate(Mirror(fen)));
    }

    [Fact]
    public void RecogniserResultsAreTakenAsTheSearchShould()
    {
        var searcher = new Searcher(640, new Options());
        searcher.UCI_Position("position startpos moves e2e4 e7e5 g1f3");
        var node = searcher.tree[3];
        // The ply is set so that mate scores are counted from here: -9999 + 3 gives -9996.
        node.Ply = 3;
        RecogniserResult Result(Bound bound, int score) => new() { recognized = true, bound = bound, score = score };
        // Exact: the score, a mate counted from this ply
        Assert.True(node.UseRecogniserResult(Result(Bound.Exact, -9999), -100, 100, out int score));
        Assert.Equal(-9996, score);
        // Lower cuts at beta, Upper at alpha, and only there
        Assert.True(node.UseRecogniserResult(Result(Bound.Lower, 500), -100, 100, out score));
        Assert.Equal(100, score);
        // A value of 50 lies inside the window, so a lower bound there gives no cut.
        Assert.False(node.UseRecogniserResult(Result(Bound.Lower, 50), -100, 100, out _));
        Assert.True(node.UseRecogniserResult(Result(Bound.Upper, -500), -100, 100, out score));
        Assert.Equal(-100, score);
        Assert.False(node.UseRecogniserResult(Result(Bound.Upper, -50), -100, 100, out _));
        // Fail searches on
        Assert.False(node.UseRecogniserResult(Result(Bound.Fail, 0), -100, 100, out _));
        // two pieces on h1, h2 and the lone king to move: an upper bound, unless it stands next to a piece
        Func<int, int, int, int, bool, RecogniserResult>[] recognisers = [Recognisers.KQQK, Recognisers.KQRK, Recognisers.KQBK,
            Recognisers.KQNK, Recognisers.KQPK, Recognisers.KRRK, Recognisers.KRBK, Recognisers.KRNK, Recognisers.KRPK];
        foreach (var recogniser in recognisers)
        {
            Assert.Equal(Bound.Upper, recogniser((int)Square.a1, (int)Square.h1, (int)Square.h2, (int)Square.e5, false).bound);
            Assert.Equal(Bound.Fail, recogniser((int)Square.a1, (int)Square.h1, (int)Square.h2, (int)Square.g3, false).bound);
        }
    }

    private static List<string> Go(string position, string go)
    {
        using var engine = new Engine();
        engine.Send("isready", position, go);
        return engine.ReadUntil("bestmove");
    }

    [Theory]
    [InlineData("4k3/8/8/8/8/8/8/4KB2 w - - 0 1")]
    [InlineData("4k3/8/8/8/8/8/8/4KN2 b - - 0 1")]
    public void LoneMinorPiecesScoreZero(string fen)
    {
        // Every info line that carries a score must report cp 0.
        Assert.All(Go("position fen " + fen, "go depth 5").Where(l => l.Contains(" score ")), l => Assert.Contains(" score cp 0 ", l));
    }

    [Fact]
    public void PawnEndingPrefersTheCaptureThatLeavesPassedPawns()
    {
        Assert.Equal("bestmove e4d5", Go("position fen 7k/8/5p2/3p4/2P1P3/8/8/6K1 w - - 0 1", "go depth 1")[^1]);
    }

    [Fact]
    public void QueenDrivesTheLoneKingToMate()
    {
        using var engine = new Engine();
        engine.Send("isready");
        var moves = new List<string>();
        bool mate_seen = false;
        // The game is capped at 40 plies. A bestmove of 0000 means the side to move has no legal
        // move.
        for (int ply = 0; ply < 40; ply++)
        {
            var lines = engine.Send("position fen 4k3/8/8/8/8/8/8/4K2Q w - - 0 1 moves " + string.Join(" ", moves), "go movetime 300").ReadUntil("bestmove");
            mate_seen |= lines.Any(l => l.Contains(" score mate "));
            string move = lines[^1].Split(' ')[1];
            if (move == "0000")
                break;
            moves.Add(move);
        }
        Assert.True(mate_seen);
        // An odd count means white made the last move, so black is the one left without a move.
        Assert.True(moves.Count % 2 == 1 && moves.Count < 30, string.Join(" ", moves)); // white moved last: black is mated
    }
}
