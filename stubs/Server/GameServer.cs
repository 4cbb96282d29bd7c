// Stand-in for the game's server: sign-in over HTTP and the quick-match protocol over TCP, on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using com.obvovan.reversi.protocol;
using FlatBuffers;
using ProtocolPlayer = com.obvovan.reversi.protocol.Player;

/// <summary>
/// Binds server_host (from remote-config.json beside the binary): HTTP on port 80 for POST /signin,
/// TCP on pvp_port for matches. Frames both ways are [id, length high, length low] + FlatBuffers
/// payload. All game state is guarded by one lock.
/// </summary>
public sealed class GameServer
{
    private const int HttpPort = 80;
    private const int StartRating = 1200;
    private const int EloFactor = 32;
    private const byte PlayRequest = 112;
    // Requests name their time zone only by display name, which tells no country: all get this.
    private const string Country = "KR";
    private static readonly TimeSpan OpponentWait = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan ComputerThinking = TimeSpan.FromMilliseconds(400);

    private readonly object gate = new object();
    private readonly HttpListener http = new HttpListener();
    private readonly List<Connection> connections = new List<Connection>();
    private readonly Dictionary<string, int> allTimeRatings = new Dictionary<string, int>();
    private TcpListener tcp;
    private Connection waiting;
    private bool stopped;

    private sealed class Connection
    {
        public TcpClient Client;
        public string Uid = string.Empty;
        public string Name;
        public Game Game;
        public Stone Stone;
        public int Request;  // counts match requests, so a stale wait timer knows it is stale
    }

    private sealed class Game
    {
        public readonly ReversiGameModel Model = new ReversiGameModel();
        public Connection Black;
        public Connection White;
        public bool Over;
    }

    private GameServer()
    {
    }

    /// <summary>
    /// Reads remote-config.json and starts listening; throws if a port is taken.
    /// </summary>
    public static GameServer Start()
    {
        string host;
        int pvpPort;
        using (JsonDocument config = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "remote-config.json"))))
        {
            host = Text(config.RootElement.GetProperty("server_host"));
            pvpPort = int.Parse(Text(config.RootElement.GetProperty("pvp_port")));
        }

        GameServer server = new GameServer();
        server.tcp = new TcpListener(IPAddress.Parse(host), pvpPort);
        server.tcp.Start();
        server.http.Prefixes.Add("http://" + host + ":" + HttpPort + "/");
        try
        {
            server.http.Start();
        }
        catch
        {
            server.tcp.Stop();
            throw;
        }
        Task.Run(server.AcceptLoop);
        Task.Run(server.HttpLoop);
        Log("listening on " + host + ": http " + HttpPort + ", match " + pvpPort);
        return server;
    }

    /// <summary>
    /// Closes both listeners and every client connection.
    /// </summary>
    public void Stop()
    {
        lock (gate)
        {
            stopped = true;
            tcp.Stop();
            http.Close();
            foreach (Connection c in connections)
            {
                c.Client.Close();
            }
        }
        Log("stopped");
    }

    private static void Log(string line)
    {
        Console.WriteLine("[Server] " + line);
    }

    private static string Text(JsonElement value)
    {
        return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
    }

    private static string NameOf(string uid)
    {
        return "guest-" + uid.Substring(0, Math.Min(6, uid.Length));
    }

    // ---- HTTP sign-in ----

    private async Task HttpLoop()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await http.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            HttpListenerResponse response = context.Response;
            try
            {
                byte[] body = SignIn(context.Request);
                response.StatusCode = body != null ? 200 : 404;
                if (body != null)
                {
                    response.ContentType = "application/json";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception e)
            {
                Log("bad sign-in request: " + e.Message);
                response.StatusCode = 400;
            }
            response.Close();
        }
    }

    /// <summary>
    /// POST /signin {uid, token, timezone} → {uid, name, country, cellColor1, cellColor2}; the
    /// cell colours are a dark and a light shade of one colour picked by the uid. Null for any
    /// other request.
    /// </summary>
    private static byte[] SignIn(HttpListenerRequest request)
    {
        if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/signin")
        {
            return null;
        }
        string uid;
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
        using (JsonDocument json = JsonDocument.Parse(reader.ReadToEnd()))
        {
            uid = json.RootElement.GetProperty("uid").GetString();
        }
        byte[] digest = SHA256.HashData(Encoding.UTF8.GetBytes(uid));
        int[] dark = digest.Take(3).Select(b => 40 + b % 120).ToArray();
        Dictionary<string, string> reply = new Dictionary<string, string>
        {
            { "uid", uid },
            { "name", NameOf(uid) },
            { "country", Country },
            { "cellColor1", "#" + string.Concat(dark.Select(v => v.ToString("X2"))) },
            { "cellColor2", "#" + string.Concat(dark.Select(v => (v + 60).ToString("X2"))) }
        };
        Log("signin " + uid + " as " + reply["name"]);
        return JsonSerializer.SerializeToUtf8Bytes(reply);
    }

    // ---- TCP match protocol ----

    private async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await tcp.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            Connection c = new Connection { Client = client };
            lock (gate)
            {
                if (stopped)
                {
                    client.Close();
                    return;
                }
                connections.Add(c);
            }
            Log("connect from " + client.Client.RemoteEndPoint);
            _ = Task.Run(() => ReadLoop(c));
        }
    }

    private async Task ReadLoop(Connection c)
    {
        byte[] header = new byte[3];
        try
        {
            NetworkStream stream = c.Client.GetStream();
            while (true)
            {
                await stream.ReadExactlyAsync(header, 0, 3);
                byte[] payload = new byte[(header[1] << 8) | header[2]];
                await stream.ReadExactlyAsync(payload, 0, payload.Length);
                lock (gate)
                {
                    if (header[0] == (byte)MessageType.MATCH_START_REQ)
                    {
                        OnMatchRequest(c, MatchReq.GetRootAsMatchReq(new ByteBuffer(payload)));
                    }
                    else if (header[0] == PlayRequest)
                    {
                        PlayReq play = PlayReq.GetRootAsPlayReq(new ByteBuffer(payload));
                        OnPlay(c, new Point { X = play.X, Y = play.Y });
                    }
                    else
                    {
                        Log("ignored message " + (char)header[0] + " from " + c.Name);
                    }
                }
            }
        }
        catch (Exception)
        {
            // The peer closed the connection, or Stop did.
        }
        lock (gate)
        {
            Drop(c);
        }
    }

    private void Drop(Connection c)
    {
        if (!connections.Remove(c))
        {
            return;
        }
        c.Client.Close();
        Log("disconnect " + (c.Name ?? "before a match request"));
        if (waiting == c)
        {
            waiting = null;
        }
        if (c.Game != null && !stopped)
        {
            Finish(c.Game, c);
        }
    }

    private void Send(Connection c, MessageType id, byte[] payload)
    {
        if (c.Client == null)
        {
            return;
        }
        byte[] frame = new byte[payload.Length + 3];
        frame[0] = (byte)id;
        frame[1] = (byte)(payload.Length >> 8);
        frame[2] = (byte)payload.Length;
        Buffer.BlockCopy(payload, 0, frame, 3, payload.Length);
        try
        {
            c.Client.GetStream().Write(frame, 0, frame.Length);
        }
        catch (Exception)
        {
            // Its read loop sees the broken connection and drops it.
        }
    }

    /// <summary>
    /// Answers WAIT, then pairs with the player already waiting (who moves first, as Black), or
    /// after OpponentWait with the computer (the waiting player is Black).
    /// </summary>
    private void OnMatchRequest(Connection c, MatchReq request)
    {
        if (c.Game != null)
        {
            Log("match request from " + c.Name + " ignored: in a game");
            return;
        }
        c.Uid = request.Uid ?? string.Empty;
        c.Name = NameOf(c.Uid);
        Log("match request from " + c.Name);
        Send(c, MessageType.WAIT, new byte[0]);
        if (waiting != null && waiting != c)
        {
            Connection first = waiting;
            waiting = null;
            StartGame(first, c);
            return;
        }
        waiting = c;
        int ticket = ++c.Request;
        Task.Delay(OpponentWait).ContinueWith(_ =>
        {
            lock (gate)
            {
                if (!stopped && waiting == c && c.Request == ticket)
                {
                    waiting = null;
                    StartGame(c, new Connection { Uid = "computer", Name = "Computer" });
                }
            }
        });
    }

    private void StartGame(Connection black, Connection white)
    {
        Game game = new Game { Black = black, White = white };
        game.Model.NewGame(8);
        black.Game = game;
        black.Stone = Stone.BLACK;
        white.Game = game;
        white.Stone = Stone.WHITE;
        Log("match " + black.Name + " (black) vs " + white.Name + " (white)");
        SendMatch(black, white, game);
        SendMatch(white, black, game);
        ComputerTurn(game);
    }

    private void SendMatch(Connection me, Connection opponent, Game game)
    {
        FlatBufferBuilder builder = new FlatBufferBuilder(256);
        VectorOffset board = MatchRes.CreateBoardVector(builder, Encode(game.Model.Board, true));
        Offset<ProtocolPlayer> meOffset = CreatePlayer(builder, me);
        Offset<ProtocolPlayer> opponentOffset = CreatePlayer(builder, opponent);
        Piece turn = game.Model.CurrentStone == Stone.BLACK ? Piece.Black : Piece.White;
        builder.Finish(MatchRes.CreateMatchRes(builder, board, turn, meOffset, opponentOffset).Value);
        Send(me, MessageType.MATCH, builder.SizedByteArray());
    }

    private Offset<ProtocolPlayer> CreatePlayer(FlatBufferBuilder builder, Connection c)
    {
        StringOffset name = builder.CreateString(c.Name);
        StringOffset country = builder.CreateString(Country);
        Piece piece = c.Stone == Stone.BLACK ? Piece.Black : Piece.White;
        return ProtocolPlayer.CreatePlayer(builder, name, country, (ushort)RatingOf(allTimeRatings, c.Uid), piece);
    }

    private void OnPlay(Connection c, Point move)
    {
        Game game = c.Game;
        if (game == null || game.Model.CurrentStone != c.Stone)
        {
            Log("move " + move.X + "," + move.Y + " from " + c.Name + " ignored: not its turn");
            return;
        }
        bool turnChanged;
        if (!game.Model.PlayPiece(move, out turnChanged))
        {
            Log("illegal move " + move.X + "," + move.Y + " from " + c.Name);
            SendBoard(c, game);
            return;
        }
        Log("move " + move.X + "," + move.Y + " by " + c.Name);
        AfterMove(game);
    }

    private void AfterMove(Game game)
    {
        if (game.Model.IsGameOver)
        {
            Finish(game, null);
            return;
        }
        SendBoard(game.Black, game);
        SendBoard(game.White, game);
        ComputerTurn(game);
    }

    private void SendBoard(Connection c, Game game)
    {
        FlatBufferBuilder builder = new FlatBufferBuilder(64);
        VectorOffset board = BoardRes.CreateBoardVector(builder, Encode(game.Model.Board, true));
        builder.Finish(BoardRes.CreateBoardRes(builder, board, game.Model.CurrentStone == c.Stone).Value);
        Send(c, MessageType.BOARD, builder.SizedByteArray());
    }

    /// <summary>
    /// When the computer is to move, it plays its first legal move after a short pause.
    /// </summary>
    private void ComputerTurn(Game game)
    {
        Connection computer = game.Model.CurrentStone == Stone.BLACK ? game.Black : game.White;
        if (computer.Client != null)
        {
            return;
        }
        Task.Delay(ComputerThinking).ContinueWith(_ =>
        {
            lock (gate)
            {
                if (stopped || game.Over)
                {
                    return;
                }
                Point move = game.Model.ValidMoves[0];
                bool turnChanged;
                game.Model.PlayPiece(move, out turnChanged);
                Log("move " + move.X + "," + move.Y + " by " + computer.Name);
                AfterMove(game);
            }
        });
    }

    /// <summary>
    /// Ends the game: by the count of stones, or as a resignation of <paramref name="resigned"/>.
    /// Both sides' ratings move by the Elo rule; each player gets its result and ratings.
    /// </summary>
    private void Finish(Game game, Connection resigned)
    {
        game.Over = true;
        game.Black.Game = null;
        game.White.Game = null;
        int black = game.Model.BlackStones;
        int white = game.Model.WhiteStones;
        double blackScore = resigned != null ? (resigned == game.Black ? 0 : 1) : black > white ? 1 : black < white ? 0 : 0.5;
        int[] allTime = Rate(allTimeRatings, game.Black.Uid, game.White.Uid, blackScore);
        FinishType type = resigned != null ? FinishType.Resign : FinishType.Normal;
        Log("finish " + type + " " + black + ":" + white + ", " + game.Black.Name + " " + allTime[0] + "->" + allTime[1] + ", " + game.White.Name + " " + allTime[2] + "->" + allTime[3]);
        sbyte[] board = Encode(game.Model.Board, false);
        foreach (Connection c in new[] { game.Black, game.White })
        {
            int i = c == game.Black ? 0 : 2;
            double score = c == game.Black ? blackScore : 1 - blackScore;
            FinishResult result = score == 1 ? FinishResult.Win : score == 0 ? FinishResult.Lose : FinishResult.Draw;
            FlatBufferBuilder builder = new FlatBufferBuilder(128);
            VectorOffset boardOffset = FinishRes.CreateBoardVector(builder, board);
            builder.Finish(FinishRes.CreateFinishRes(builder, type, result, boardOffset, allTime[i], allTime[i + 1], allTime[i], allTime[i + 1]).Value);
            Send(c, MessageType.FINISH, builder.SizedByteArray());
        }
    }

    private static int RatingOf(Dictionary<string, int> ratings, string uid)
    {
        int rating;
        return ratings.TryGetValue(uid, out rating) ? rating : StartRating;
    }

    /// <summary>
    /// { black before, black after, white before, white after }.
    /// </summary>
    private static int[] Rate(Dictionary<string, int> ratings, string black, string white, double blackScore)
    {
        int blackRating = RatingOf(ratings, black);
        int whiteRating = RatingOf(ratings, white);
        double expected = 1 / (1 + Math.Pow(10, (whiteRating - blackRating) / 400.0));
        int change = (int)Math.Round(EloFactor * (blackScore - expected));
        ratings[black] = blackRating + change;
        ratings[white] = whiteRating - change;
        return new[] { blackRating, blackRating + change, whiteRating, whiteRating - change };
    }

    /// <summary>
    /// 16 bytes, 2 bits a square, high bits first; row r in bytes 2r (columns 0-3) and 2r+1
    /// (columns 4-7): 00 empty, 01 black, 10 white, 11 hint.
    /// </summary>
    private static sbyte[] Encode(Stone[,] board, bool hints)
    {
        sbyte[] bytes = new sbyte[16];
        for (int row = 0; row < 8; row++)
        {
            for (int column = 0; column < 8; column++)
            {
                Stone stone = board[row, column];
                int bits = stone == Stone.BLACK ? 1 : stone == Stone.WHITE ? 2 : stone == Stone.VALID_SIGN && hints ? 3 : 0;
                bytes[2 * row + column / 4] |= (sbyte)(bits << (6 - 2 * (column % 4)));
            }
        }
        return bytes;
    }
}
