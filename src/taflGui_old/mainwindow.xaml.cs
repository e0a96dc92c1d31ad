/*
 * Runs a WPF board window as a front end for a separate engine process, which it starts with
 * redirected standard input and output and talks to in single text lines. Engine output arrives on
 * a worker thread and is only queued under a lock; a DispatcherTimer drains the queue on the UI
 * thread and turns commands such as pos, moves, highlight and boardsize into changes to the board
 * arrays and a redraw. Mouse drags, setup clicks and ribbon commands go the other way, as lines
 * written to the engine's input. Board state lives in arrays indexed [x, y], where y = 0 is the
 * top row, and DrawGameArea rebuilds the whole canvas from those arrays on each change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;


namespace taflGui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Piece codes; the numeric values match the digits used in the position strings that
        /// showFen writes and cmdPos reads.
        /// </summary>
        enum pcEnum { empty=0, att = 1, def = 2, king = 3 };
        /// <summary>
        /// Pixel edge length of one cell. The boardsize command resets it to 40, or to 48 for a
        /// 9-board and 60 for a 7-board.
        /// </summary>
        private int fieldSize = 40;
        /// <summary>
        /// Number of cells per side. All board arrays are 18 by 18, so the code only works while
        /// bsize is at most 18.
        /// </summary>
        private int bsize = 9;
        bool engineIsRunning = false;
        bool _setupMode=false;
        /// <summary>
        /// The setter also recolours cellBoard, so the mode is visible. Board_MouseDown branches on
        /// this value: in setup mode a click edits cells, and otherwise it starts a drag.
        /// </summary>
        bool setupMode
        {
            get
            {
                return _setupMode;
            }
            set
            {
                _setupMode = value;
                if (value == true)
                {
                    cellBoard.Background = new SolidColorBrush(Color.FromRgb(192, 144, 64));
                }
                else
                {
                    cellBoard.Background = new SolidColorBrush(Color.FromRgb(64, 128, 255));
                }
            }
        }
        bool dragMode = false;
        /// <summary>
        /// Cell where the current drag started, as board indices. A value can be negative or past
        /// the edge when the press lands outside the grid.
        /// </summary>
        int dragX, dragY=0;
        /// <summary>
        /// Pointer offset inside the start cell. Move and drop subtract it so the piece stays under
        /// the point where it was grabbed.
        /// </summary>
        private Point dragMouseOffset;
        private int dragHooverX=0;
        private int dragHooverY=0;
        /// <summary>
        /// Ellipse drawn for each occupied cell, or null for an empty one. DrawGameArea rebuilds
        /// it, and a drag can only start on a cell with a non-null entry.
        /// </summary>
        private Ellipse[,] dragPiece = new Ellipse[18, 18];
        /// <summary>
        /// Board contents, indexed [x, y] with row 0 at the top.
        /// </summary>
        private pcEnum[,] pclist = new pcEnum[18, 18];
        /// <summary>
        /// Side to move. showFen writes it as 'A' or 'D' after the cell digits.
        /// </summary>
        private pcEnum gamecolor = pcEnum.att;
        /// <summary>
        /// Overlay flags. highlight, basecamp and escape are set by engine commands; moveto marks
        /// the drop targets of the piece being dragged.
        /// </summary>
        bool [,] highlight        = new bool[18, 18];
        bool [,] basecamp         = new bool[18, 18];
        bool [,] escape           = new bool[18, 18];
        bool [,] moveto           = new bool[18, 18];
        /// <summary>
        /// Legal moves from the engine's last "moves" line, each written as "from-to" in the
        /// lowercase form that fieldStr produces.
        /// </summary>
        List<string> moves = new List<string>();
        int level = 5;
        UIElement[,] elements = new UIElement[18, 18];
        /// <summary>
        /// Frame that marks the drop cell during a drag. DrawGameArea re-adds it first after
        /// clearing the canvas, so it survives each redraw.
        /// </summary>
        Rectangle hoover = new Rectangle();
        /// <summary>
        /// Piece that a left click places in setup mode; the pcatt, pcdef and pcking radio handlers
        /// set it.
        /// </summary>
        pcEnum drawpiece = pcEnum.att;
        /// <summary>
        /// Engine output lines waiting for the UI thread. Both the output handler and the timer
        /// touch it only inside lock(engineData).
        /// </summary>
        List<String> engineData = new List<string>();
        DispatcherTimer timer = new DispatcherTimer();
        Process pipeClient = new Process();

        /// <summary>
        /// Must run InitializeComponent first, because the setupMode setter below uses cellBoard.
        /// Only the bsize-by-bsize corner of each array is reset here.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            hoover.StrokeThickness = 4;
            hoover.Stroke = new SolidColorBrush( Color.FromArgb(200,255 , 0,0));
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    pclist[x, y] = pcEnum.empty;
                }
            }
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    highlight[x, y] = false;
                    basecamp[x, y] = false;
                    escape[x, y] = false;
                    moveto[x, y] = false;
                }
            }
            setupMode = false;
        }

        /// <summary>
        /// Returns the text unchanged; it is used for the window title.
        /// </summary>
        private string tr(string value)
        {
            return value;
        }
        /// <summary>
        /// Rebuilds every canvas child in paint order: the drop-target frame, the centre square,
        /// overlay fills, coordinate labels, grid lines, then pieces. Children added later draw on
        /// top, so pieces cover the fills. Each call makes new ellipses and replaces every entry of
        /// dragPiece.
        /// </summary>
        private void DrawGameArea()
        {
            board.Background = new SolidColorBrush(Color.FromRgb(192, 255, 192));
            board.Height = bsize * fieldSize;
            board.Width = bsize * fieldSize;
            boardOuter.Height = bsize * fieldSize;
            boardOuter.Width = bsize * fieldSize;

            board.Children.Clear();
            board.Children.Add(hoover);
            hoover.Width = fieldSize;
            hoover.Height = fieldSize;

            Rectangle middle = new Rectangle();
            middle.Fill = Brushes.DarkGreen;
            middle.Width = fieldSize;
            middle.Height = fieldSize;
            board.Children.Add(middle);
            // Integer division gives the centre cell; for bsize 9 it is index 4, the fifth cell.
            Canvas.SetLeft(middle, (bsize / 2) * fieldSize);
            Canvas.SetTop(middle, (bsize / 2) * fieldSize);
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    // When several flags hold on one cell, the last assignment wins: highlight
                    // over moveto, moveto over escape, and escape over basecamp.
                    if ((highlight[x, y]) || (basecamp[x, y]) || (escape[x, y]) || (moveto[x,y]))
                    { 
                        Rectangle hlfield = new Rectangle();
                        if (basecamp[x, y]) hlfield.Fill = Brushes.LightGreen;
                        if (escape[x, y]) hlfield.Fill = new SolidColorBrush(Color.FromRgb(255, 240, 160));
                        if (moveto[x, y]) hlfield.Fill = Brushes.Pink;
                        if (highlight[x, y]) hlfield.Fill = Brushes.LightBlue;
                        hlfield.Width = fieldSize;
                        hlfield.Height = fieldSize;
                        board.Children.Add(hlfield);
                        Canvas.SetLeft(hlfield, x * fieldSize);
                        Canvas.SetTop(hlfield, y * fieldSize);
                    }
                }
            }
            for (int pos = 0; pos < bsize; pos++)
            {
                Label boardchar = new Label();
                // Column letters go below the grid, starting with 'A' for code 65.
                boardchar.Content = Convert.ToChar(65+pos);
                boardchar.Background = Brushes.Transparent;
                boardchar.Width = fieldSize - 2;
                boardchar.FontSize = 0.5*fieldSize;
                boardchar.Foreground = Brushes.Yellow;
                boardchar.HorizontalContentAlignment = HorizontalAlignment.Center;
                board.Children.Add(boardchar);
                Canvas.SetLeft(boardchar, pos*fieldSize);
                Canvas.SetTop(boardchar, bsize * fieldSize);
            }
            for (int pos = 0; pos < bsize; pos++)
            {
                Label boardint = new Label();
                // Row numbers go left of the grid and count from the bottom: pos 0 shows "1"
                // beside row y = bsize-1.
                boardint.Content = (pos + 1).ToString();
                boardint.Background = Brushes.Transparent;
                boardint.Width = fieldSize - 2;
                boardint.FontSize = 0.5 * fieldSize;
                boardint.Foreground = Brushes.Yellow;
                boardint.HorizontalContentAlignment = HorizontalAlignment.Center;
                board.Children.Add(boardint);
                Canvas.SetLeft(boardint, -fieldSize);
                Canvas.SetTop(boardint,(bsize - pos-1)*fieldSize);
            }
            // bsize+1 lines, so both outer edges get a line.
            for (int pos = 0; pos <= bsize; pos++)
            {
                Line l = new Line();
                l.X1 = pos * fieldSize;
                l.Y1 = 0;
                l.X2 = l.X1;
                l.Y2 = bsize * fieldSize;
                l.Fill = Brushes.Red;
                l.StrokeThickness = 2;
                l.Stroke = Brushes.Blue;
                board.Children.Add(l);
            }
            for (int pos = 0; pos <= bsize; pos++)
            {
                Line l = new Line();
                l.Y1 = pos * fieldSize;
                l.X1 = 0;
                l.Y2 = l.Y1;
                l.X2 = bsize*fieldSize;
                l.Fill = Brushes.Red;
                l.StrokeThickness = 2;
                l.Stroke = Brushes.Blue;
                board.Children.Add(l);
            }
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    dragPiece[x, y] = null;
                    if (pclist[x, y] != pcEnum.empty)
                    {
                        Ellipse piece = new Ellipse();
                        dragPiece[x, y] = piece;
                        piece.Width = 0.8 * fieldSize;
                        piece.Height = 0.8 * fieldSize;
                        if (pclist[x, y] == pcEnum.att)
                        {
                            piece.Fill = Brushes.Brown;
                            piece.Stroke = Brushes.Black;
                            piece.StrokeThickness = 1;
                        }
                        if (pclist[x, y] == pcEnum.def)
                        {
                            piece.Fill = Brushes.White;
                            piece.Stroke = Brushes.DarkGray;
                            piece.StrokeThickness = 1;
                        }
                        if (pclist[x, y] == pcEnum.king)
                        {
                            piece.Fill = Brushes.White;
                            piece.Stroke = Brushes.Red;
                            piece.StrokeThickness = 3;
                        }
                        board.Children.Add(piece);
                        // A 0.1 cell inset on an ellipse 0.8 cells wide centres the piece in its
                        // cell.
                        Canvas.SetLeft(piece, (x + 0.1) * fieldSize);
                        Canvas.SetTop(piece, (y + 0.1) * fieldSize);
                    }
                }
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            DrawGameArea();
        }
        /// <summary>
        /// Turns indices into the engine's cell names with rows counted from the bottom. For
        /// example, with bsize 9, x=2 and y=0 give "c9".
        /// </summary>
        string fieldStr(int x,int y)
        {
            return "abcdefghijklmnopqrstuvwxyz"[x].ToString() + (bsize-y).ToString();
        }
        private void Board_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point mp = e.GetPosition(board);
            // Math.Floor makes clicks left of or above the grid negative, not 0, so the range
            // checks below reject them.
            int x = (int)(Math.Floor(mp.X / fieldSize));
            int y = (int)(Math.Floor(mp.Y / fieldSize));
            if (setupMode)
            {
                if ((x < 0) || (y < 0) || (x >= bsize) || (y >= bsize)) return;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Only one king is kept: placing a king first clears every existing king.
                    if (drawpiece == pcEnum.king)
                    {
                        for (int j = 0; j < bsize; j++)
                        {
                            for (int i = 0; i < bsize; i++)
                            {
                                if (pclist[i, j] == pcEnum.king) pclist[i, j] = pcEnum.empty;
                            }
                        }
                    }
                    pclist[x, y] = drawpiece;
                }
                else
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    pclist[x, y] = pcEnum.empty;
                }
                DrawGameArea();
                // Updates the text box and clipboard without sending the edited position to the
                // engine.
                showFen(false);
            }
            else
            {
                dragX = x;
                dragY = y;
                // Stored even when the press misses the grid; MouseMove and MouseUp only use it
                // while dragMode is set.
                dragMouseOffset = new Point(mp.X - fieldSize * x, mp.Y - fieldSize * y);
                if ((dragX >= 0) && (dragY >= 0) && (dragX < bsize) && (dragY < bsize))
                {
                    if (dragPiece[x, y] != null)
                    {
                        string from = fieldStr(x, y);
                        dragMode = true;
                        if (from != "")
                        {
                            // Marks the target of every listed move that starts at the grabbed
                            // cell. For example, with bsize 9, "c9-c5" gives to = "c5", so x =
                            // 'c'-'a' = 2 and y = 9-5 = 4.
                            for (int i = 0; i < moves.Count(); i++)
                            {
                                if (moves[i].Split('-')[0] == from)
                                {
                                    string to = moves[i].Split('-')[1];
                                    moveto[to[0] - 'a', bsize - int.Parse(to.Substring(1))] = true;
                                }
                            }
                        }
                        // The redraw shows the pink targets. It also replaces the ellipse in
                        // dragPiece[x, y], and that new ellipse is the one MouseMove then moves.
                        DrawGameArea();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the board as bsize*bsize digits, row by row from the top, then 'A' or 'D' for the
        /// side to move; a 9-board gives 82 characters. The string always goes to the text box and
        /// clipboard, and it is sent to the engine as "pos ..." only when send is true.
        /// </summary>
        private void showFen(bool send)
        {
            StringBuilder sb = new StringBuilder();
            if (pclist == null) return;
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    switch (pclist[x, y])
                    {
                        case pcEnum.empty: sb.Append("0"); break;
                        case pcEnum.att: sb.Append("1"); break;
                        case pcEnum.def: sb.Append("2"); break;
                        case pcEnum.king: sb.Append("3"); break;
                    }
                }
            }
            if (gamecolor == pcEnum.att) sb.Append("A");
            if (gamecolor == pcEnum.def) sb.Append("D");
            this.txtPosition.Text = "pos " + sb.ToString();
            if (send == true) sendToEngine("pos " + sb.ToString());
            Clipboard.SetText(sb.ToString());
        }
        /// <summary>
        /// Reverse of showFen's format. It needs at least bsize*bsize+1 characters, and any other
        /// character leaves that cell or the side to move unchanged. It then redraws the board and
        /// echoes the position without sending it.
        /// </summary>
        void cmdPos(string positionString)
        {
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    switch (positionString[bsize * y + x])
                    {
                        case '0': pclist[x, y] = pcEnum.empty; break;
                        case '1': pclist[x, y] = pcEnum.att; break;
                        case '2': pclist[x, y] = pcEnum.def; break;
                        case '3': pclist[x, y] = pcEnum.king; break;
                    }
                }
            }
            switch (positionString[bsize * bsize])
            {
                case 'A': gamecolor = pcEnum.att; break;
                case 'D': gamecolor = pcEnum.def; break;
            }
            DrawGameArea();
            showFen(false);
        }
        /// <summary>
        /// Same cell layout as a position string: '1' sets a flag, '0' clears it, and any other
        /// character leaves it as it was.
        /// </summary>
        void cmdHighlight(string positionString)
        {
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    switch (positionString[bsize * y + x])
                    {
                        case '0': highlight[x, y] = false; break;
                        case '1': highlight[x, y] = true; break;
                    }
                }
            }
            DrawGameArea();
        }
        /// <summary>
        /// Same layout and rules as cmdHighlight, applied to the basecamp flags.
        /// </summary>
        void cmdBaseCamp(string positionString)
        {
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    switch (positionString[bsize * y + x])
                    {
                        case '0': basecamp[x, y] = false; break;
                        case '1': basecamp[x, y] = true; break;
                    }
                }
            }
            DrawGameArea();
        }
        /// <summary>
        /// Same layout and rules as cmdHighlight, applied to the escape flags.
        /// </summary>
        void cmdEscape(string positionString)
        {
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    switch (positionString[bsize * y + x])
                    {
                        case '0': escape[x, y] = false; break;
                        case '1': escape[x, y] = true; break;
                    }
                }
            }
            DrawGameArea();
        }

        /// <summary>
        /// Runs on the UI thread, so only this method turns engine output into changes to controls.
        /// It copies and clears the queue, then handles the lines in arrival order. The whole batch
        /// runs while the lock is held, so the output handler waits until it finishes.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            lock(engineData)
            { 
                if (engineData.Count > 0)
                {
                    List<string> lines = engineData.ToList();
                    engineData.Clear();
                    foreach (string line in lines)
                    {
                        string[] cmd = line.Split(' ');
                        // cmd[1] is the second space-separated token, which holds the full
                        // position string.
                        if (cmd[0] == "pos") cmdPos(cmd[1]);
                        else if (cmd[0] == "moves")
                        {
                            moves.Clear();
                            // Substring(6) skips "moves " and splits the rest on spaces. A bare
                            // "moves" line leaves the list empty.
                            if (line.Length > 6) moves = line.Substring(6).Split(' ').ToList<string>();
                            cmdPlay.IsEnabled = true;
                        }
                        else if (cmd[0] == "clear")
                        {
                            txtConsole.Text = "";
                        }
                        else if (cmd[0] == "highlight")
                        {
                            cmdHighlight(cmd[1]);
                        }
                        else if (cmd[0] == "basecamp")
                        {
                            cmdBaseCamp(cmd[1]);
                        }
                        else if (cmd[0] == "escape")
                        {
                            cmdEscape(cmd[1]);
                        }
                        else if (cmd[0] == "savegame")
                        {
                            // 9 is the length of "savegame "; the rest uses '|' for line breaks,
                            // which cmdSave turns into newlines.
                            cmdSave(line.Substring(9));
                        }
                        else if (cmd[0] == "savepos")
                        {
                            // 8 is the length of "savepos ".
                            cmdSave(line.Substring(8));
                        }
                        else if (cmd[0] == "boardsize")
                        {
                            // Only the size fields change here; the board is not redrawn until a
                            // later command calls DrawGameArea.
                            this.bsize = int.Parse(cmd[1]);
                            this.fieldSize = 40;
                            if (bsize == 9) fieldSize = 48;
                            if (bsize == 7) fieldSize = 60;
                        }
                        else if (cmd[0] == "print")
                        {
                            // Skips "print " (6 characters) and adds the rest to the console.
                            txtConsole.Text = txtConsole.Text + line.Substring(6) + "\n";
                        }
                        else if (cmd[0] == "ready")
                        {
                            // The engine's ready line enables the game-type menu, then sends the
                            // default game type and level 5.
                            engineIsRunning = true;
                            this.setGametype("Saami_Tablut_(Historical)");
                            sendToEngine("level 5");
                        }
                        else txtConsole.Text = txtConsole.Text + line + "\n";
                    }
                }
            }
        }


        /// <summary>
        /// Called once, from Window_Initialized. It hooks up the timer, then picks the engine:
        /// tafl.exe in the working directory, unless a "-engine" argument gives another path. If
        /// the start fails, it shows the error and ends the process with code 1.
        /// </summary>
        private void runClient()
        {
            timer.Tick += new EventHandler(dispatcherTimer_Tick);
            timer.Start();
            pipeClient.StartInfo.FileName = ".\\tafl.exe";
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Count(); i++)
            {
                // ++i takes the next argument as the path and skips it in the loop.
                if (args[i] == "-engine") pipeClient.StartInfo.FileName = args[++i];
            }

            pipeClient.StartInfo.UseShellExecute = false;
            pipeClient.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            pipeClient.StartInfo.RedirectStandardInput = true;
            pipeClient.StartInfo.RedirectStandardOutput = true;
            pipeClient.OutputDataReceived += new DataReceivedEventHandler(NetOutputDataHandler);

            try
            {
                pipeClient.Start();
                // BeginOutputReadLine has to follow Start; from then on each output line reaches
                // NetOutputDataHandler on a worker thread.
                pipeClient.BeginOutputReadLine();
                pipeClient.StandardInput.WriteLine("windows");
            }
            catch(Exception e1)
            {
                clsErrorTrap.showException(e1);
                Environment.Exit(1);
            }
            sendToEngine("windows");
        }
        /// <summary>
        /// Runs on a worker thread and only queues lines. Null data, which marks end of stream, and
        /// empty lines are dropped.
        /// </summary>
        private void NetOutputDataHandler(object sendingProcess,
        DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                lock(engineData){ 
                  engineData.Add(outLine.Data);
                }
            } 
        } 


        /// <summary>
        /// Writes one command per line to the engine's standard input.
        /// </summary>
        private void sendToEngine(string s)
        {
            pipeClient.StandardInput.WriteLine(s);
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            runClient();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void CmdClear_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Tells the engine to quit when the window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            pipeClient.StandardInput.WriteLine("quit");
            engineIsRunning = false;
        }

        /// <summary>
        /// Return sends the console input to the engine as it stands and clears the box.
        /// </summary>
        private void TxtInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key== Key.Return)
            {
                sendToEngine(txtInput.Text);
                txtInput.Text = "";
            }
        }

        /// <summary>
        /// The drop cell comes from the piece's top-left corner, rounded to the nearest cell. For
        /// example, with fieldSize 48, offset 10 and pointer x 130: (130-10)/48 + 0.5 = 3, so endx
        /// = 3. A move to another cell updates pclist here and sends "guimove from to", where cells
        /// are numbered bsize*y+x (c9 on a 9-board is 2).
        /// </summary>
        private void Board_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (dragMode)
            {
                dragMode = false;
                hoover.Visibility = Visibility.Hidden;
                Point mp = e.GetPosition(board);
                int endx = (int)(Math.Floor((mp.X - dragMouseOffset.X) / fieldSize + 0.5));
                int endy = (int)(Math.Floor((mp.Y - dragMouseOffset.Y) / fieldSize + 0.5));
                if ((dragX >= 0) && (dragY >= 0) && (dragX < bsize) && (dragY < bsize)
                    && (endx >= 0) && (endy >= 0) && (endx < bsize) && (endy < bsize))
                {
                    if ((endx != dragX) || (endy != dragY))
                    {
                        this.pclist[endx, endy] = pclist[dragX, dragY];
                        this.pclist[dragX, dragY] = pcEnum.empty;
                        sendToEngine("guimove " + (bsize * dragY + dragX).ToString() + " " + (bsize * endy + endx).ToString());
                    }
                }
                // Clears the drop targets. The redraw also puts the dragged ellipse back on the
                // grid, either at its new cell or at its old one.
                for (int y = 0; y < bsize; y++)
                {
                    for (int x = 0; x < bsize; x++)
                    {
                        moveto[x, y] = false;
                    }
                }
                DrawGameArea();
            }
            // Runs on every mouse release, and sends the position to the engine only in setup
            // mode.
            showFen(setupMode);
        }

        private void CmbGametype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Disables Play until the timer handles the next "moves" line, which enables it again.
        /// </summary>
        private void CmdPlay_Click(object sender, RoutedEventArgs e)
        {
            cmdPlay.IsEnabled = false;
            sendToEngine("guimove -1 -1");
        }

        private void Ribbon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Entering the setup tab turns on setup mode and syncs the side-to-move radios to
            // gamecolor. The radios are disabled while syncing, because their Checked handlers
            // only send a position when enabled.
            Ribbon rb = (sender as Ribbon);
            RibbonTab rbt = (rb.SelectedItem as RibbonTab);
            if (rbt.Name == "tabsetup")
            {
                setupMode = true;
                movewhite.IsEnabled = false;
                moveblack.IsEnabled = false;
                if (gamecolor == pcEnum.def) { movewhite.IsChecked = true; }
                else { moveblack.IsChecked = true; }
                movewhite.IsEnabled = true;
                moveblack.IsEnabled = true;
            }
            else setupMode = false;
        }

        /// <summary>
        /// The white radio makes defenders the side to move and sends the position to the engine.
        /// </summary>
        private void Movewhite_Checked(object sender, RoutedEventArgs e)
        {
            if (movewhite.IsEnabled)
            {
                gamecolor = pcEnum.def;
                showFen(true);
            }
        }

        /// <summary>
        /// The black radio makes attackers the side to move and sends the position to the engine.
        /// </summary>
        private void Moveblack_Checked(object sender, RoutedEventArgs e)
        {
            if (moveblack.IsEnabled)
            {
                gamecolor = pcEnum.att;
                showFen(true);
            }
        }

        /// <summary>
        /// Sets the ribbon label and window title, and sends the game type with spaces replaced by
        /// underscores.
        /// </summary>
        private void setGametype(string value)
        {
            cmdGametype.Label = value;
            Title = tr("Tafler") + " - " + value;
            sendToEngine("gametype " + value.Replace(" ", "_"));
        }

        private void gametype_Click(object sender, RoutedEventArgs e)
        {
            // Ignored until the engine's ready line has arrived.
            if (!engineIsRunning) return;
            setGametype((sender  as RibbonMenuItem).Header.ToString());
        }

        /// <summary>
        /// Renders the board canvas at 96 dpi at its current size and writes it as a PNG. Nothing
        /// is written if the dialog is cancelled.
        /// </summary>
        private void MnuSaveImage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog Dlg = new Microsoft.Win32.SaveFileDialog();
            Dlg.Filter = "Png file|*.png";
            Dlg.RestoreDirectory = true;
            if (Dlg.ShowDialog() == true)
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)board.ActualWidth, (int)board.ActualHeight, 96d, 96d, PixelFormats.Pbgra32);
                rtb.Clear();
                rtb.Render(board);
                PngBitmapEncoder en = new PngBitmapEncoder();
                en.Frames.Add(BitmapFrame.Create(rtb));
                using (var stream = File.Create(Dlg.FileName)) en.Save(stream);
            }
        }

        /// <summary>
        /// Called when the engine answers savegame or savepos. It asks for a file name, turns '|'
        /// into line breaks and writes the text; cancelling writes nothing.
        /// </summary>
        private void cmdSave(string text)
        {
            Microsoft.Win32.SaveFileDialog Dlg = new Microsoft.Win32.SaveFileDialog();
            Dlg.Filter = "Textfile (*.txt)|*.txt";
            Dlg.RestoreDirectory = true;
            if (Dlg.ShowDialog() == true)
            {
                File.WriteAllText(Dlg.FileName, text.Replace("|", "\n"));
            }
        }

        /// <summary>
        /// Tells the engine to quit, then ends the process with exit code 1.
        /// </summary>
        private void MnuExit_Click(object sender, RoutedEventArgs e)
        {
            pipeClient.StandardInput.WriteLine("quit");
            engineIsRunning = false;
            Environment.Exit(1);
        }

        /// <summary>
        /// Empties the board, keeps the side to move, and sends the empty position to the engine.
        /// </summary>
        private void MnuClear_Click(object sender, RoutedEventArgs e)
        {
            for (int y = 0; y < bsize; y++)
            {
                for (int x = 0; x < bsize; x++)
                {
                    pclist[x, y] = pcEnum.empty;
                }
            }
            DrawGameArea();
            showFen(true);
        }

        private void MnuSaveGame_Click(object sender, RoutedEventArgs e)
        {
            // The engine's reply comes back as a "savegame" line, which the timer hands to
            // cmdSave.
            sendToEngine("savegame");
        }

        private void MnuSavePosition_Click(object sender, RoutedEventArgs e)
        {
            // The engine's reply comes back as a "savepos" line, which the timer hands to cmdSave.
            sendToEngine("savepos");
        }

        private void CmdNew_Click(object sender, RoutedEventArgs e)
        {
            // New, Setup and Setup-New all send the same newgame command.
            sendToEngine("newgame");
        }

        private void CmdSetup_Click(object sender, RoutedEventArgs e)
        {
            sendToEngine("newgame");
        }

        private void SetupNew_Click(object sender, RoutedEventArgs e)
        {
            sendToEngine("newgame");
        }

        private void CmdBack_Click(object sender, RoutedEventArgs e)
        {
            // Asks the engine to take back a move; any board change comes back through later
            // engine output.
            sendToEngine("takeback");
        }

        private void Lvl3_Click(object sender, RoutedEventArgs e)
        {
            // Each level handler stores the level, sends it, and shows the clicked menu item's
            // header as the label.
            level = 3;
            sendToEngine("level " + level.ToString());
            cmdLevel.Label = (sender as RibbonMenuItem).Header.ToString();
        }

        private void Lvl4_Click(object sender, RoutedEventArgs e)
        {
            level = 4;
            sendToEngine("level " + level.ToString());
            cmdLevel.Label = (sender as RibbonMenuItem).Header.ToString();
        }

        private void Lvl5_Click(object sender, RoutedEventArgs e)
        {
            level = 5;
            sendToEngine("level " + level.ToString());
            cmdLevel.Label = (sender as RibbonMenuItem).Header.ToString();
        }

        private void Lvl6_Click(object sender, RoutedEventArgs e)
        {
            level = 6;
            sendToEngine("level " + level.ToString());
            cmdLevel.Label = (sender as RibbonMenuItem).Header.ToString();
        }

        private void pcdef_Checked(object sender, RoutedEventArgs e)
        {
            // Each of the three piece radios sets the piece that setup clicks will place.
            drawpiece = pcEnum.def;
        }

        private void pcking_Checked(object sender, RoutedEventArgs e)
        {
            drawpiece = pcEnum.king;
        }

        private void pcatt_Checked(object sender, RoutedEventArgs e)
        {
            drawpiece = pcEnum.att;
        }

        private void LvlNone_Click(object sender, RoutedEventArgs e)
        {
            // Sends level -1.
            level = -1;
            sendToEngine("level " + level.ToString());
            cmdLevel.Label = (sender as RibbonMenuItem).Header.ToString();
        }

        /// <summary>
        /// The piece follows the pointer, keeping its grab offset. Z-index 101 keeps it above the
        /// frame at 100. The frame uses the same rounding as Board_MouseUp, so it marks the cell
        /// where a drop would land, and it shows only when that cell is a listed target.
        /// </summary>
        private void Board_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragMode)
            {
                Point p = e.GetPosition(board);
                Canvas.SetLeft(dragPiece[dragX, dragY], p.X - dragMouseOffset.X);
                Canvas.SetTop(dragPiece[dragX, dragY], p.Y - dragMouseOffset.Y);
                Panel.SetZIndex(dragPiece[dragX, dragY], 101);
                dragHooverX = (int)(Math.Floor((p.X - dragMouseOffset.X) / fieldSize + 0.5));
                dragHooverY = (int)(Math.Floor((p.Y - dragMouseOffset.Y) / fieldSize + 0.5));
                Canvas.SetLeft(hoover, dragHooverX * fieldSize);
                Canvas.SetTop(hoover, dragHooverY * fieldSize);
                Panel.SetZIndex(hoover, 100);
                if ((dragHooverX >= 0) && (dragHooverY >= 0) && (dragHooverX < bsize) && (dragHooverY < bsize))
                {
                    if (moveto[dragHooverX, dragHooverY]) hoover.Visibility = Visibility.Visible;
                    else hoover.Visibility = Visibility.Hidden;
                }
                else hoover.Visibility = Visibility.Hidden;
            }
        }

    }
}
