// Stand-in for the usage-log server, which can't be had here. It answers the Sender's handshake
// with the key it shares with the LoggerSecurity stand-in (stubs/LoggerSecurity/LoggerSecurity.c),
// stores the zipped logs that a proven client uploads, and stores what FileUploader PUTs.
// Usage: dotnet run --project stubs/LogServer -- <port> <store folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Elnerex.UsageLog.LogServer
{
    public static class Program
    {
        // The names and the key that both sides of the handshake agree on (see LoggerSecurity.c).
        private const string StepHeader = "X-UsageLog-Step";
        private const string InitiateStep = "Initiate";
        private const string UploadStep = "Upload";
        private const string FileNameHeader = "X-UsageLog-FileName";
        private const string ServerResponseNode = "ServerResponse";
        private const string ServerMessageNode = "ServerChallenge";
        private const int MessageSize = 39;
        private const int EncMessageSize = 88;
        private const int SaltSize = 8;
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("Elnerex usage log stand-in key");

        private static readonly HashSet<string> IssuedChallenges = new HashSet<string>();

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: LogServer <port> <store folder>");
                return 2;
            }
            string store = Directory.CreateDirectory(args[1]).FullName;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/, storing in " + store);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context, store);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Handle(HttpListenerContext context, string store)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            string step = request.Headers[StepHeader];
            context.Response.StatusCode = 403;
            if (request.HttpMethod == "PUT")
            {
                Store(store, Uri.UnescapeDataString(request.Url.Segments.Last()), body);
                context.Response.StatusCode = 200;
            }
            else if (request.HttpMethod == "POST" && step == InitiateStep && body.Length == EncMessageSize)
            {
                byte[] plain = Decrypt(body);
                byte[] response = new byte[MessageSize];
                for (int i = 0; i < MessageSize; i++)
                {
                    response[i] = (byte)(plain[i] ^ Key[i % Key.Length]);
                }
                byte[] challenge = new byte[MessageSize];
                const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                for (int i = 0; i < MessageSize; i++)
                {
                    challenge[i] = (byte)letters[RandomNumberGenerator.GetInt32(letters.Length)];
                }
                lock (IssuedChallenges)
                {
                    IssuedChallenges.Add(Convert.ToBase64String(challenge));
                }
                string xml = "<Handshake><" + ServerResponseNode + ">" + ToSignedList(response) + "</" + ServerResponseNode + "><" +
                    ServerMessageNode + ">" + ToSignedList(Encrypt(challenge)) + "</" + ServerMessageNode + "></Handshake>";
                context.Response.StatusCode = 200;
                context.Response.ContentType = "text/xml";
                byte[] answer = Encoding.UTF8.GetBytes(xml);
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            }
            else if (request.HttpMethod == "POST" && step == UploadStep && body.Length > MessageSize &&
                request.Headers[FileNameHeader] != null)
            {
                bool proven;
                lock (IssuedChallenges)
                {
                    proven = IssuedChallenges.Remove(Convert.ToBase64String(body, 0, MessageSize));
                }
                if (proven)
                {
                    Store(store, request.Headers[FileNameHeader], body.Skip(MessageSize).ToArray());
                    context.Response.StatusCode = 200;
                }
            }
            Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + (step ?? "") + " -> " + context.Response.StatusCode);
        }

        private static void Store(string store, string fileName, byte[] content)
        {
            string path = Path.Combine(store, Path.GetFileName(fileName));
            File.WriteAllBytes(path, content);
            Console.WriteLine("stored " + path + " (" + content.Length + " bytes)");
        }

        private static string ToSignedList(byte[] bytes)
        {
            return string.Join("|", bytes.Select(b => ((sbyte)b).ToString()));
        }

        private static byte KeyStream(int i, byte[] salt)
        {
            return (byte)(Key[i % Key.Length] ^ salt[i % SaltSize] ^ (byte)(i * 29));
        }

        private static byte[] Encrypt(byte[] plain)
        {
            byte[] encrypted = RandomNumberGenerator.GetBytes(EncMessageSize);
            for (int i = 0; i < MessageSize; i++)
            {
                encrypted[SaltSize + i] = (byte)(plain[i] ^ KeyStream(i, encrypted));
            }
            return encrypted;
        }

        private static byte[] Decrypt(byte[] encrypted)
        {
            byte[] plain = new byte[MessageSize];
            for (int i = 0; i < MessageSize; i++)
            {
                plain[i] = (byte)(encrypted[SaltSize + i] ^ KeyStream(i, encrypted));
            }
            return plain;
        }
    }
}
