using RensaLio;

namespace Renriro2.Tests;

public class BookTests
{
    // an engine in a folder that holds the shipped book
    private static Engine WithBook()
    {
        string folder = Engine.NewFolder();
        // The engine looks for the book in its working directory, so each test gets a fresh folder
        // holding a copy.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "renriro2.book"), Path.Combine(folder, "renriro2.book"));
        var engine = new Engine(folder);
        engine.Send("isready").Expect("readyok");
        return engine;
    }

    private static List<string> Book(Engine engine, string position) =>
        engine.Send(position, "book", "isready").ReadUntil("readyok").Where(l => l != "readyok").ToList();

    [Fact]
    public void BookListsTheMovesOfThePosition()
    {
        using var engine = WithBook();
        var start = Book(engine, "position startpos");
        Assert.Equal(4, start.Count);
        Assert.Contains("Move e2e4\tGames   100\tPoints   108 Win % 54", start);
        var replies = Book(engine, "position startpos moves e2e4");
        // Substring(5) strips the "Move " prefix.
        Assert.Equal(new[] { "c7c5", "e7e5", "e7e6" }, replies.Select(l => l.Split('\t')[0].Substring(5)).OrderBy(m => m));
        Assert.Equal(new[] { "No book moves found." }, Book(engine, "position startpos moves a2a3"));
    }

    [Fact]
    public void GoPlaysABookMoveAtOnceUnlessOwnBookIsOff()
    {
        using var engine = WithBook();
        var lines = engine.Send("position startpos", "go movetime 1000").ReadUntil("bestmove");
        Assert.Single(lines);
        Assert.Contains(lines[0], new[] { "bestmove e2e4", "bestmove d2d4", "bestmove c2c4", "bestmove g1f3" });
        lines = engine.Send("setoption name OwnBook value false", "go depth 3").ReadUntil("bestmove");
        Assert.Contains(lines, l => l.StartsWith("info depth 3 "));
    }

    [Fact]
    public void BookFileOptionReadsThatFile()
    {
        var searcher = new Searcher(640, new Options());
        searcher.UCI_Position("position startpos");
        string file = Path.Combine(Engine.NewFolder(), "other.book");
        // Each record is a key, a move, then points and games. Win % is points / (2 × games): 3 /
        // 4 is 75 here, and 108 / 200 is 54 for e2e4.
        using (var writer = new BinaryWriter(File.Create(file)))
        {
            writer.Write(searcher.Root.ZobristKey);
            writer.Write(searcher.Board.MoveFromUCIformat("a2a3"));
            writer.Write((ushort)3);
            writer.Write((ushort)2);
        }
        using var engine = WithBook();
        // Before the option is set, the shipped book is still the one in use.
        Assert.Equal(4, Book(engine, "position startpos").Count);
        engine.Send("setoption name Book File value " + file);
        Assert.Equal(new[] { "Move a2a3\tGames     2\tPoints     3 Win % 75" }, Book(engine, "position startpos"));
        // a2a3 is the only book move, so go must play it.
        Assert.Equal("bestmove a2a3", engine.Send("go movetime 1000").Expect("bestmove"));
    }
}
