/*
 * Runs a UCI engine loop: Main reads standard input line by line and passes each trimmed line to
 * handleMessageFromGUI until the quit flag is set. The handler matches commands by prefix and
 * forwards them to a Searcher and the shared Options. Only position and isready create the
 * Searcher, so go, stop and the others do nothing until one of those has arrived. Exceptions that
 * reach Main end the loop and are appended to a log file.
 */
using System;
using System.Resources;
using System.Diagnostics;
using System.Threading;
using RensaLio;
using System.IO;

namespace Renriro2
{
	class Renriro2Engine
	{
		const string LOG = "Renriro2.log";
		private static Searcher search = null;
		private static Options options = new Options();
		private static bool uci_init = false;
		private static bool quit = false;
		private static bool debug = false;
		
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				while (!quit)
				{
					string sCommand = System.Console.ReadLine();
					if (sCommand != null)
					{
						handleMessageFromGUI(sCommand.Trim());
					}
					else
					{
						handleMessageFromGUI("quit"); // standard input is closed: leave as on quit
					}
				}
			}
			catch (Exception exc)
			{
				WriteToLog(exc.Message);
				WriteToLog(exc.StackTrace);
			}
		}

		private static void handleMessageFromGUI(string cmd)
		{
			if (debug)
			{
				System.Console.WriteLine("info string " + cmd);
				WriteToLog(cmd);
			}

			// A second uci matches none of the later prefixes and has no space, so it is dropped
			// silently.
			if (cmd == "uci" && !uci_init)
			{
				Searcher.UCI_uci();
				options.SendOptionInfo();
				System.Console.WriteLine("uciok");
				uci_init = true;
			}
			else if (cmd.StartsWith("debug"))
			{
				// Any "on" in the line turns debug on, so "debug on" enables it and "debug off"
				// disables it.
				if (cmd.IndexOf("on") != -1)
				{
					debug = true;
					System.Console.WriteLine("info string entering debug mode");
				}
				else
				{
					debug = false;
					System.Console.WriteLine("info string leaving debug mode");
				}
			}
			else if (cmd.StartsWith("position"))
			{
				if (search == null)
					InitSearchVariables();

				search.UCI_Position(cmd);
			}
			else if (cmd.StartsWith("go"))
			{
				if (search != null)
				{
					search.UCI_Go(cmd);
				}
			}
			else if (cmd.StartsWith("ponderhit"))
			{
				if (search != null)
				{
					search.UCI_PonderHit();
				}
			}
			else if (cmd.StartsWith("isready"))
			{
				if (search == null)
					InitSearchVariables();

				System.Console.WriteLine("readyok");
			}
			else if (cmd.StartsWith("stop"))
			{
				if (search != null)
				{
					search.UCI_Stop();
				}
			}
			else if (cmd.StartsWith("quit"))
			{
				// The search is stopped before the flag is set, so the read loop exits only after
				// the running search has been halted.
				if (search != null)
				{
					search.UCI_Stop();
				}

				quit = true;
			}
			else if (cmd.StartsWith("setoption"))
			{
				options.HandleSetOptionCommand(cmd);
			}
			else if (cmd.StartsWith("ucinewgame"))
			{
				if (search != null)
				{
					search.UCI_ucinewgame();
				}
			}
			else if (cmd.StartsWith("perft"))
			{
				if (search != null)
				{
					// The depth is the text after "perft ", so "perft 4" gives 4.
					search.Perft(int.Parse(cmd.Substring("perft ".Length)));
				}
			}
			else if (cmd.StartsWith("divide"))
			{
				if (search != null)
				{
					search.Divide(int.Parse(cmd.Substring("divide ".Length)));
				}
			}
			else if (cmd.StartsWith("book"))
			{
				if (search != null)
				{
					search.Book();
				}
			}
			else if (cmd.StartsWith("oracle"))
			{
				EndgameOracles.generate();
			}
			else if (cmd.StartsWith("stats"))
			{
				//flip statistics gathering on/off
				options.FlipGatherStatistics();
			}
			else
			{
				int sp;
				if ((sp = cmd.IndexOf(' ')) != -1)
				{
					// Unknown leading words are stripped and the rest retried: "xyz go depth 5"
					// becomes "go depth 5". A line with no space is ignored.
					handleMessageFromGUI(cmd.Substring(sp+1));
				}
			}
		}
		
		private static void InitSearchVariables()
		{
			search = new Searcher(640, options);
			RensaLio.EndgameOracles.load();
		}
		
		private static void WriteToLog(string cmd)
		{
			// Append mode keeps earlier entries.
			using (StreamWriter stream = new StreamWriter(LOG, true))
			{
				stream.WriteLine(cmd);
				stream.Flush();
				stream.Close();
			}
		}
	}
}
