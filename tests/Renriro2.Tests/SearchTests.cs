using System.Collections;
using System.Diagnostics;
using RensaLio;

namespace Renriro2.Tests;

public class SearchTests
{
    private const string Italian = "position startpos moves e2e4 e7e5 g1f3 b8c6 f1c4";

    private static List<string> LegalMoves(string position)
    {
        // This runs in process, independent of the engine under test, so legality is checked
        // separately.
        var searcher = new Searcher(640, new Options());
        searcher.UCI_Position(position);
        var moves = new ArrayList();
        searcher.CRAAAPFindLegalMoves(moves, new ArrayList());
        return moves.Cast<string>().ToList();
    }

    private static string BestMove(List<string> lines) => lines[^1].Split(' ')[1];

    private static string LastScore(List<string> lines) =>
        lines.Last(l => l.Contains(" score ")).Split(" score ")[1].Split(" pv")[0];

    /// <summary>
    /// The commands in before go ahead of isready, so options are set before the position and the
    /// search.
    /// </summary>
    private static List<string> Go(string position, string go, params string[] before)
    {
        using var engine = new Engine();
        engine.Send(before).Send("isready", position, go);
        return engine.ReadUntil("bestmove");
    }

    [Fact]
    public void GoDepthSearchesEveryDepthAndAnswersALegalMove()
    {
        var lines = Go(Italian, "go depth 6");
        Assert.Contains(lines, l => l.StartsWith("info depth 6 seldepth"));
        Assert.Contains(BestMove(lines), LegalMoves(Italian));
    }

    [Fact]
    public void GoNodesStopsNearTheNodeCount()
    {
        var lines = Go(Italian, "go nodes 20000");
        // The fifth field of an "info time" line is the node count; the largest one must not pass
        // the limit.
        long nodes = lines.Where(l => l.StartsWith("info time")).Max(l => long.Parse(l.Split(' ')[4]));
        Assert.InRange(nodes, 1, 20000);
        Assert.Contains(BestMove(lines), LegalMoves(Italian));
    }

    [Fact]
    public void GoMovetimeAnswersInAboutThatTime()
    {
        using var engine = new Engine();
        // The clock starts only after readyok, so engine start-up is not counted.
        engine.Send("isready", Italian).Expect("readyok");
        var watch = Stopwatch.StartNew();
        var lines = engine.Send("go movetime 500").ReadUntil("bestmove");
        // The range allows for timer and process overhead either way.
        Assert.InRange(watch.ElapsedMilliseconds, 400, 3000);
        Assert.Contains(BestMove(lines), LegalMoves(Italian));
    }

    [Fact]
    public void GoWithClockAnswersALegalMove()
    {
        var lines = Go(Italian, "go wtime 60000 btime 60000 winc 1000 binc 1000");
        Assert.Contains(BestMove(lines), LegalMoves(Italian));
    }

    [Fact]
    public void InfiniteSearchRunsUntilStopAndQuitEndsASearch()
    {
        using var engine = new Engine();
        // The perft count is kept to show later that searching and stopping leave the board
        // unchanged.
        string perft = engine.Send("isready", Italian, "perft 2").Expect("Perft").Split(" ( ")[0];
        engine.Send("go infinite");
        Thread.Sleep(1500);
        var lines = engine.Send("stop").ReadUntil("bestmove", 10);
        Assert.Contains(BestMove(lines), LegalMoves(Italian));
        // a stop at once, before the first root move is searched, still answers a legal move
        lines = engine.Send("go infinite", "stop").ReadUntil("bestmove", 10);
        Assert.Contains(BestMove(lines), LegalMoves(Italian));
        // the board is as it was: the same position still counts right
        Assert.StartsWith(perft + " ( ", engine.Send("perft 2").Expect("Perft"));
        engine.Send("go infinite", "quit");
        // quit must end the process even while an infinite search is running.
        Assert.True(engine.Exited(10000));
    }

    [Fact]
    public void PonderhitTurnsPonderingIntoASearchThatNamesAPonderMove()
    {
        using var engine = new Engine();
        engine.Send("setoption name Ponder value true", "isready", Italian, "go ponder wtime 20000 btime 20000");
        Thread.Sleep(1000);
        engine.Send("ponderhit");
        string[] best = engine.Expect("bestmove", 30).Split(' ');
        Assert.Equal("ponder", best[2]);
        Assert.Contains(best[1], LegalMoves(Italian));
        // The ponder move must be legal in the position after the best move.
        Assert.Contains(best[3], LegalMoves(Italian + " " + best[1]));
    }

    [Fact]
    public void SearchmovesRestrictsTheRoot()
    {
        var lines = Go("position startpos", "go depth 5 searchmoves a2a3 b2b3");
        Assert.Contains(BestMove(lines), new[] { "a2a3", "b2b3" });
        // Every reported line must start with one of the allowed root moves.
        Assert.All(lines.Where(l => l.Contains(" pv ")), l => Assert.Matches(" pv (a2a3|b2b3)", l));
    }

    [Fact]
    public void MultiPVPrintsThreeLinesPerDepth()
    {
        var lines = Go(Italian, "go depth 5", "setoption name MultiPV value 3");
        foreach (int line in new[] { 1, 2, 3 })
            Assert.Contains(lines, l => l.StartsWith("info multipv " + line + " depth 5 "));
        // the answer is the first line's move, whichever order the lines came in
        Assert.Equal(lines.Last(l => l.StartsWith("info multipv 1 ")).Split(" pv ")[1].Split(' ')[0], BestMove(lines));
    }

    [Fact]
    public void MultiPVPonderMoveIsTheReplyOfItsOwnFirstLine()
    {
        using var engine = new Engine();
        // A search first runs in another position, so the check below shows the ponder move comes
        // from this search's first line.
        engine.Send("setoption name OwnBook value false", "setoption name Ponder value true", "isready", Italian, "go depth 5");
        engine.ReadUntil("bestmove");
        const string position = "position startpos moves d2d4 d7d5";
        engine.Send("setoption name MultiPV value 3", position, "go depth 5");
        var lines = engine.ReadUntil("bestmove");
        string[] best = lines[^1].Split(' ');
        // The bestmove and ponder pair must be the first two moves of the last multipv 1 line.
        Assert.Equal(lines.Last(l => l.StartsWith("info multipv 1 ")).Split(" pv ")[1].Split(' ')[..2], new[] { best[1], best[3] });
        Assert.Contains(best[3], LegalMoves(position + " " + best[1]));
    }

    [Fact]
    public void ShowRefutationsNamesTheRefutingReply()
    {
        var lines = Go(Italian, "go depth 8", "setoption name UCI_ShowRefutations value true");
        // Four fields mean a refuted move followed by its refuting reply.
        var refutation = lines.First(l => l.StartsWith("info refutation ") && l.Split(' ').Length == 4).Split(' ');
        Assert.Contains(refutation[3], LegalMoves(Italian + " " + refutation[2]));
    }

    [Fact]
    public void LowSkillAndNewGameStillPlayLegalMoves()
    {
        using var engine = new Engine();
        engine.Send("setoption name Skill value 40", "isready", Italian, "go depth 5");
        Assert.Contains(engine.Expect("bestmove").Split(' ')[1], LegalMoves(Italian));
        engine.Send("ucinewgame", "position startpos", "go depth 5");
        Assert.Contains(engine.Expect("bestmove").Split(' ')[1], LegalMoves("position startpos"));
    }

    [Fact]
    public void StatsPrintsTheStatisticsAfterTheSearch()
    {
        using var engine = new Engine();
        engine.Send("isready", Italian, "stats").Expect("info string Statistics is ON");
        var lines = engine.Send("go depth 6").ReadUntil("bestmove");
        foreach (string line in new[] { "info string hashmove cutoffs", "info string killer one cutoffs", "info string hashmove found", "info string Cut nodes hit", "info string Branching factor depth 2", "info string history" })
            Assert.Contains(lines, l => l.StartsWith(line));
    }

    [Theory]
    [InlineData("position fen 6k1/5ppp/8/8/8/8/8/R5K1 w - - 0 1", "mate 1", "a1a8")]
    [InlineData("position fen k7/8/2K5/8/8/8/8/7R w - - 0 1", "mate 2", null)]
    public void MatesAreScoredByTheirDistance(string position, string score, string move)
    {
        var lines = Go(position, "go depth 5");
        Assert.Equal(score, LastScore(lines));
        // With several mates in two, the answer is checked against the first move of the last
        // reported pv.
        Assert.Equal(move ?? lines.Last(l => l.Contains(" pv ")).Split(" pv ")[1].Split(' ')[0], BestMove(lines));
    }

    [Theory]
    [InlineData("position fen 7k/5Q2/5K2/8/8/8/8/8 w - - 0 1", "go depth 4 searchmoves f7g6")] // stalemate
    [InlineData("position fen 6k1/1r4p1/5p2/7Q/8/8/1q4PP/7K w - - 0 1", "go depth 7")]      // perpetual check
    [InlineData("position fen 7k/8/8/8/8/8/8/KQ6 w - - 99 80", "go depth 4")]               // fifty moves
    public void DrawsScoreZero(string position, string go)
    {
        Assert.Equal("cp 0", LastScore(Go(position, go)));
    }

    [Fact]
    public void MateOnTheFiftiethMoveStillCounts()
    {
        // A mate on the hundredth halfmove is scored as mate, not as a fifty-move draw.
        Assert.Equal("mate 1", LastScore(Go("position fen 6k1/5ppp/8/8/8/8/8/R5K1 w - - 99 80", "go depth 4")));
    }
}
