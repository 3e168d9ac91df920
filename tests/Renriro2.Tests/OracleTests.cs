using RensaLio;

namespace Renriro2.Tests;

/// <summary>A folder in which the engine has run "oracle" twice.</summary>
public sealed class OracleFolder
{
    /// <summary>
    /// Each engine run gets a fresh folder, so the first run always finds no tables and must
    /// generate them.
    /// </summary>
    public readonly string Folder = Engine.NewFolder();
    public readonly List<string> FirstRun, SecondRun;

    public OracleFolder()
    {
        // Generating the tables takes far longer than loading them, hence five times the wait of
        // the second run.
        using (var engine = new Engine(Folder))
            FirstRun = engine.Send("oracle", "isready").ReadUntil("readyok", 300);
        using (var engine = new Engine(Folder))
            SecondRun = engine.Send("oracle", "isready").ReadUntil("readyok", 60);
    }
}

[CollectionDefinition("oracles")]
public class OracleCollection : ICollectionFixture<OracleFolder> { }

[Collection("oracles")]
public class OracleTests(OracleFolder oracles)
{
    /// <summary>
    /// These point the oracles at this fixture's folder, where the engine saved the tables.
    /// </summary>
    private sealed class KQK : EndgameOracleKQK { public KQK(string folder) { directory_name = folder + "/oracles"; } }
    private sealed class KRK : EndgameOracleKRK { public KRK(string folder) { directory_name = folder + "/oracles"; } }
    private sealed class KPK : EndgameOracleKPK { public KPK(string folder) { directory_name = folder + "/oracles"; } }

    [Fact]
    public void OracleGeneratesTheTablesOnceAndSavesThem()
    {
        Assert.Contains("Saved the kpk oracle", oracles.FirstRun);
        // Each table has a fixed file size, and the white-to-move and black-to-move files are the
        // same size.
        foreach (var (name, size) in new[] { ("kqk", 29568), ("krk", 29568), ("kpk", 86688) })
            foreach (string side in new[] { "wtm", "btm" })
                Assert.Equal(size, new FileInfo(Path.Combine(oracles.Folder, "oracles", name + ".dtm_" + side)).Length);
        // The second run prints nothing but readyok, so the saved tables were loaded rather than
        // built again.
        Assert.Equal(new[] { "readyok" }, oracles.SecondRun);
    }

    // the longest win of a three-men oracle, in moves, with white to move
    private static int LongestMate(Func<int, int, int, int> probe)
    {
        // A score above 9000 is a win; 9999 minus the score counts plies. For example, 9980 gives
        // (19 + 1) / 2 = 10 moves.
        int longest = 0;
        for (int king = 0; king < 64; king++)
            for (int piece = 0; piece < 64; piece++)
                for (int opp_king = 0; opp_king < 64; opp_king++)
                    if (king != piece && piece != opp_king && Recognisers.distance(king, opp_king) > 1)
                    {
                        int score = probe(king, piece, opp_king);
                        if (score > 9000)
                            longest = Math.Max(longest, (9999 - score + 1) / 2);
                    }
        return longest;
    }

    [Fact]
    public void TablesHoldTheKnownLongestMates()
    {
        var kqk = new KQK(oracles.Folder);
        var krk = new KRK(oracles.Folder);
        Assert.True(kqk.load() && krk.load());
        Assert.Equal(10, LongestMate((k, q, o) => kqk.probe(k, q, o, false)));
        Assert.Equal(16, LongestMate((k, r, o) => krk.probe(k, r, o, false)));
    }

    [Fact]
    public void KpkTellsWinsFromDraws()
    {
        var kpk = new KPK(oracles.Folder);
        Assert.True(kpk.load());
        // 3k4/8/3K4/3P4/8/8/8/8: won with either side to move
        Assert.True(kpk.probe((int)Square.d6, (int)Square.d5, (int)Square.d8, false) > 9000);
        // The same position probed with black to move scores as a loss.
        Assert.True(kpk.probe((int)Square.d6, (int)Square.d5, (int)Square.d8, true) < -9000);
        // k7/8/8/8/P7/8/8/7K w: the king is in the square
        Assert.Equal(0, kpk.probe((int)Square.h1, (int)Square.a4, (int)Square.a8, false));
    }

    [Fact]
    public void WithoutTablesKqkFallsBackToTheRecogniser()
    {
        var fallback = EndgameOracles.KQK((int)Square.e1, (int)Square.d1, (int)Square.e8, false);
        var recogniser = Recognisers.KQK((int)Square.e1, (int)Square.d1, (int)Square.e8, false);
        // Without tables the recogniser's score is only a lower bound.
        Assert.Equal(Bound.Lower, fallback.bound);
        Assert.Equal(recogniser.score, fallback.score);
    }

    private string Score(string fen, int depth)
    {
        using var engine = new Engine(oracles.Folder);
        var lines = engine.Send("isready", "position fen " + fen, "go depth " + depth).ReadUntil("bestmove");
        return lines.Last(l => l.Contains(" score ")).Split(" score ")[1].Split(" pv")[0];
    }

    [Fact]
    public void AfterARestartTheSearchScoresKrkByTheTable()
    {
        var krk = new KRK(oracles.Folder);
        Assert.True(krk.load());
        // This uses the same plies-to-moves conversion as LongestMate.
        int moves = (9999 - krk.probe((int)Square.e1, (int)Square.a1, (int)Square.e5, false) + 1) / 2;
        Assert.Equal("mate " + moves, Score("8/8/8/4k3/8/8/8/R3K3 w - - 0 1", 8));
    }

    [Fact]
    public void AfterARestartTheSearchScoresKpkWinsAsWonAndDrawsAsZero()
    {
        Assert.StartsWith("mate ", Score("3k4/8/3K4/3P4/8/8/8/8 w - - 0 1", 6));
        Assert.StartsWith("mate -", Score("3k4/8/3K4/3P4/8/8/8/8 b - - 0 1", 6));
        // The king is inside the pawn's square, so this is a draw and scores exactly zero.
        Assert.Equal("cp 0", Score("k7/8/8/8/P7/8/8/7K w - - 0 1", 6));
    }
}
