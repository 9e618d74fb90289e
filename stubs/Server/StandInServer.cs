// Stand-in for the app's web server: a small HTTP server on 127.0.0.1 (HttpListener). Under /Modules/ it serves the
// module files that the app's libraries download, built on first request from placeholder clips it synthesizes: the CRM
// corpus (Talker0.zip .. Talker7.zip, one clip per callsign, colour and number), the dichotic sentences (DSI.zip with
// DSI_1.wav .. DSI_6.wav) and the TEN noise file (white noise). A CRM clip is a chord of one tone per word and a
// sentence a single tone, so that a run can tell which clip played (WordFrequency, SentenceFrequency). Requests are
// routed by path prefix (routes), one handler each. GET /version?v=... answers the app's version check with
// {"Accepted": AcceptsVersion}; PUT /upload/<path> stores the request body as UploadFolder/<path> (the app sends its log
// files as /upload/<app>/<organization>/<study>/<user>/<file>).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Server
{
    public sealed class StandInServer : IDisposable
    {
        public const int DefaultPort = 8765;
        public const int SamplingRate = 44100;
        public const double ClipDuration = 0.25;
        public const string TENFileName = "TEN+noise+HDA-200.wav";

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Lazy<byte[]>> modules = new Dictionary<string, Lazy<byte[]>>();
        private readonly List<(string prefix, Action<HttpListenerContext> handler)> routes = new List<(string, Action<HttpListenerContext>)>();

        public string Address { get; }

        public bool AcceptsVersion { get; set; } = true;

        public string UploadFolder { get; set; } = Path.Combine(Path.GetTempPath(), "stand-in-server-uploads");

        /// <summary>Port 0 takes a free one.</summary>
        public StandInServer(int port = DefaultPort)
        {
            float[][][] words = Enumerable.Range(0, 4).Select(w => Enumerable.Range(0, 8).Select(i => Tone(WordFrequency(w, i), ClipDuration)).ToArray()).ToArray();
            for (int talker = 0; talker < 8; talker++)
            {
                int t = talker;
                modules[$"Talker{t}.zip"] = new Lazy<byte[]>(() => Zip(
                    from callsign in Enumerable.Range(0, 8)
                    from colour in Enumerable.Range(0, 4)
                    from number in Enumerable.Range(0, 8)
                    select ($"{callsign:00}{colour:00}{number:00}.wav", Wave(words[0][t], words[1][callsign], words[2][colour], words[3][number]))));
            }
            modules["DSI.zip"] = new Lazy<byte[]>(() => Zip(Enumerable.Range(1, 6).Select(i => ($"DSI_{i}.wav", Wave(Tone(SentenceFrequency(i), 2 * ClipDuration))))));
            Random random = new Random(1);
            modules[TENFileName] = new Lazy<byte[]>(() => Wave(Enumerable.Range(0, 2 * SamplingRate).Select(_ => (float)(0.2 * random.NextDouble() - 0.1)).ToArray()));
            routes.Add(("/Modules/", ServeModule));
            routes.Add(("/version", AnswerVersion));
            routes.Add(("/upload/", StoreUpload));

            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            _ = Serve();
        }

        /// <summary>Word 0 talker, 1 callsign, 2 colour, 3 number; index as in the app's enums (0-based).</summary>
        public static double WordFrequency(int word, int index) => 250.0 * (1 + 8 * word + index);

        /// <summary>Sentence 1..6 of the dichotic sentences.</summary>
        public static double SentenceFrequency(int sentence) => 500.0 * sentence;

        /// <summary>The environment variables that point the app's module downloads at a server at this address.</summary>
        public static (string name, string value)[] Settings(string address) => new[]
        {
            ("CRM_MODULE_ADDRESS", address + "/Modules"),
            ("DSI_MODULE_ADDRESS", address + "/Modules"),
            ("TEN_NOISE_ADDRESS", $"{address}/Modules/{TENFileName}")
        };

        public void Dispose() => listener.Close();

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                Action<HttpListenerContext> handler = routes.FirstOrDefault(r => path.StartsWith(r.prefix, StringComparison.Ordinal)).handler;
                if (handler == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    handler(context);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private void ServeModule(HttpListenerContext context)
        {
            string name = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring("/Modules/".Length));
            if (!modules.TryGetValue(name, out Lazy<byte[]> module))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] content = module.Value;
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
        }

        private void AnswerVersion(HttpListenerContext context)
        {
            Console.WriteLine($"Version {context.Request.QueryString["v"]}: {(AcceptsVersion ? "accepted" : "refused")}");
            byte[] content = System.Text.Encoding.UTF8.GetBytes($"{{\"Accepted\": {(AcceptsVersion ? "true" : "false")}}}");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(content, 0, content.Length);
        }

        private void StoreUpload(HttpListenerContext context)
        {
            string[] parts = context.Request.Url.AbsolutePath.Substring("/upload/".Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (parts.Any(p => p == "" || p == "." || p == ".." || p.IndexOfAny(Path.GetInvalidFileNameChars().Append('\\').ToArray()) >= 0))
            {
                context.Response.StatusCode = 400;
                return;
            }
            string path = Path.Combine(parts.Prepend(UploadFolder).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            {
                context.Request.InputStream.CopyTo(file);
            }
            Console.WriteLine($"Stored {path}");
        }

        private static float[] Tone(double frequency, double duration) =>
            Enumerable.Range(0, (int)(duration * SamplingRate)).Select(i => (float)(0.05 * Math.Sin(2 * Math.PI * frequency * i / SamplingRate))).ToArray();

        /// <summary>Mono 16-bit PCM of the sum of equally long parts.</summary>
        private static byte[] Wave(params float[][] parts)
        {
            short[] samples = new short[parts[0].Length];
            foreach (float[] part in parts)
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] += (short)Math.Round(part[i] * short.MaxValue);
                }
            }
            using MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write("RIFF"u8);
                writer.Write(36 + 2 * samples.Length);
                writer.Write("WAVEfmt "u8);
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SamplingRate);
                writer.Write(2 * SamplingRate);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data"u8);
                writer.Write(2 * samples.Length);
                writer.Write(System.Runtime.InteropServices.MemoryMarshal.AsBytes(samples.AsSpan()));
            }
            return stream.ToArray();
        }

        private static byte[] Zip(IEnumerable<(string name, byte[] content)> files)
        {
            using MemoryStream stream = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach ((string name, byte[] content) in files)
                {
                    using Stream entry = archive.CreateEntry(name, CompressionLevel.Fastest).Open();
                    entry.Write(content, 0, content.Length);
                }
            }
            return stream.ToArray();
        }
    }
}
