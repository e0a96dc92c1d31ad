// Stand-in for the tafl engine that taflGui drives over standard input and output.
// It knows each game type's board and start position and slides pieces along rows and columns;
// it has no captures, no forbidden squares, no end of game and no search (Play makes the first legal move).
using System;
using System.Collections.Generic;
using System.Linq;

namespace tafl
{
    class Program
    {
        const string tablut = "000111000" + "000010000" + "000020000" + "100020001" + "112232211" + "100020001" + "000020000" + "000010000" + "000111000";
        // start positions, row by row from the top: 0 empty, 1 attacker, 2 defender, 3 king
        static Dictionary<string, string> startpos = new Dictionary<string, string>
        {
            { "Brandubh", "0001000" + "0001000" + "0002000" + "1123211" + "0002000" + "0001000" + "0001000" },
            { "Ard_Ri", "0011100" + "0001000" + "1022201" + "1123211" + "1022201" + "0001000" + "0011100" },
            { "Saami_Tablut_(Historical)", tablut },
            { "Tablut", tablut },
            { "Tawlbwrdd", "00001110000" + "00001010000" + "00000100000" + "00000200000" + "11002220011" + "10122322101" + "11002220011" + "00000200000" + "00000100000" + "00001010000" + "00001110000" },
            { "Hnefatafl", "00011111000" + "00000100000" + "00000000000" + "10000200001" + "10002220001" + "11022322011" + "10002220001" + "10000200001" + "00000000000" + "00000100000" + "00011111000" },
        };
        static string gametype = "Saami_Tablut_(Historical)";
        static int bsize = 9;
        static char[] pclist;
        static char gamecolor = 'A';
        static int level = 5;
        static List<string> history = new List<string>();
        static List<int[]> played = new List<int[]>();

        static void Main(string[] args)
        {
            newGame();
            Console.WriteLine("ready");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] cmd = line.Split(' ');
                try
                {
                    if (cmd[0] == "quit") return;
                    else if (cmd[0] == "windows") { }
                    else if (cmd[0] == "gametype") cmdGametype(cmd[1]);
                    else if (cmd[0] == "newgame")
                    {
                        Console.WriteLine("clear");
                        newGame();
                        sendPos();
                    }
                    else if (cmd[0] == "guimove") cmdGuimove(int.Parse(cmd[1]), int.Parse(cmd[2]));
                    else if (cmd[0] == "takeback")
                    {
                        if (history.Count == 0) Console.WriteLine("print no move to take back");
                        else
                        {
                            cmdPos(history.Last());
                            history.RemoveAt(history.Count - 1);
                            played.RemoveAt(played.Count - 1);
                        }
                        sendPos();
                    }
                    else if (cmd[0] == "pos")
                    {
                        cmdPos(cmd[1]);
                        history.Clear();
                        played.Clear();
                        sendPos();
                    }
                    else if (cmd[0] == "level")
                    {
                        level = int.Parse(cmd[1]);
                        Console.WriteLine("print level " + level.ToString());
                    }
                    else if (cmd[0] == "savegame")
                    {
                        Console.WriteLine("savegame " + gametype + string.Concat(played.Select(m => "|" + fieldStr(m[0]) + "-" + fieldStr(m[1]))));
                    }
                    else if (cmd[0] == "savepos")
                    {
                        Console.WriteLine("savepos " + string.Concat(Enumerable.Range(0, bsize).Select(y => new string(pclist, bsize * y, bsize) + "|")) + gamecolor);
                    }
                    else Console.WriteLine("print unknown command: " + line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("print " + line + ": " + e.Message);
                }
            }
        }

        static void cmdGametype(string value)
        {
            if (!startpos.ContainsKey(value))
            {
                Console.WriteLine("print unknown game type: " + value);
                return;
            }
            gametype = value;
            newGame();
            Console.WriteLine("boardsize " + bsize.ToString());
            Console.WriteLine("basecamp " + startpos[gametype].Replace('2', '0').Replace('3', '0'));
            char[] escape = new string('0', bsize * bsize).ToCharArray();
            escape[0] = escape[bsize - 1] = escape[bsize * (bsize - 1)] = escape[bsize * bsize - 1] = '1';
            Console.WriteLine("escape " + new string(escape));
            sendPos();
        }

        static void newGame()
        {
            bsize = (int)Math.Sqrt(startpos[gametype].Length);
            cmdPos(startpos[gametype] + "A");
            history.Clear();
            played.Clear();
        }

        static void cmdPos(string positionString)
        {
            pclist = positionString.Substring(0, bsize * bsize).ToCharArray();
            gamecolor = positionString[bsize * bsize];
        }

        static void cmdGuimove(int from, int to)
        {
            List<int[]> legal = legalMoves();
            int[] move = (from == -1) ? legal.FirstOrDefault() : legal.FirstOrDefault(m => (m[0] == from) && (m[1] == to));
            if (move == null) Console.WriteLine((from == -1) ? "print no legal move" : "print illegal move");
            else
            {
                history.Add(new string(pclist) + gamecolor);
                played.Add(move);
                pclist[move[1]] = pclist[move[0]];
                pclist[move[0]] = '0';
                gamecolor = (gamecolor == 'A') ? 'D' : 'A';
            }
            sendPos();
        }

        static List<int[]> legalMoves()
        {
            List<int[]> legal = new List<int[]>();
            int[] dx = { 1, -1, 0, 0 };
            int[] dy = { 0, 0, 1, -1 };
            for (int from = 0; from < bsize * bsize; from++)
            {
                if ((pclist[from] == '0') || ((pclist[from] == '1') != (gamecolor == 'A'))) continue;
                for (int d = 0; d < 4; d++)
                {
                    for (int x = from % bsize + dx[d], y = from / bsize + dy[d];
                         (x >= 0) && (y >= 0) && (x < bsize) && (y < bsize) && (pclist[bsize * y + x] == '0');
                         x += dx[d], y += dy[d])
                    {
                        legal.Add(new int[] { from, bsize * y + x });
                    }
                }
            }
            return legal;
        }

        static string fieldStr(int field)
        {
            return "abcdefghijklmnopqrstuvwxyz"[field % bsize].ToString() + (bsize - field / bsize).ToString();
        }

        static void sendPos()
        {
            char[] highlight = new string('0', bsize * bsize).ToCharArray();
            if (played.Count > 0) highlight[played.Last()[0]] = highlight[played.Last()[1]] = '1';
            Console.WriteLine("pos " + new string(pclist) + gamecolor);
            Console.WriteLine("highlight " + new string(highlight));
            Console.WriteLine(("moves " + string.Join(" ", legalMoves().Select(m => fieldStr(m[0]) + "-" + fieldStr(m[1])))).TrimEnd());
        }
    }
}
