// Replacement for J2534-Sharp (namespace SAE.J2534), which the package registry does not serve:
// only the members that MainForm and PassThruDevice call, under the library's names.
// Behind the channel stands a plain stand-in for a pass-thru interface with one ECU on its K-line.
// The ECU's memory is the file that the environment variable J2534_ECU names, one line per request:
// "<request bytes in hex> = <data bytes in hex>", e.g. "1A 8A = 32 30 32 34".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SAE.J2534
{
    public enum Protocol
    {
        ISO14230 = 4
    }

    public enum Baud
    {
        ISO14230 = 10400
    }

    public enum ConnectFlag
    {
        NONE = 0
    }

    public enum Parameter
    {
        DATA_RATE = 1,
        NODE_ADDRESS = 4
    }

    public enum ResultCode
    {
        STATUS_NOERROR = 0x00,
        ERR_BUFFER_EMPTY = 0x10
    }

    public class APIInfo
    {
        public string Name { get; private set; }
        public string Filename { get; private set; }

        public APIInfo(string name, string filename)
        {
            Name = name;
            Filename = filename;
        }
    }

    // On Windows the installed interfaces come from the registry; here the stand-in K-line
    // interface is listed when J2534_ECU names an existing ECU file, and its Filename is that file.
    public class APIFactory : IDisposable
    {
        public static IEnumerable<APIInfo> GetAPIinfo()
        {
            string file = Environment.GetEnvironmentVariable("J2534_ECU");
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                yield return new APIInfo("K-Line stand-in (" + Path.GetFileName(file) + ")", Path.GetFullPath(file));
            }
        }

        public static API GetAPI(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("No J2534 interface at " + filename, filename);
            }
            return new API(filename);
        }

        public void Dispose()
        {
        }
    }

    public class API
    {
        private readonly string ecuFile;

        internal API(string ecuFile)
        {
            this.ecuFile = ecuFile;
        }

        public Device GetDevice(string deviceName)
        {
            return new Device(ecuFile);
        }
    }

    public class Device
    {
        private readonly string ecuFile;

        internal Device(string ecuFile)
        {
            this.ecuFile = ecuFile;
        }

        public Channel GetChannel(Protocol protocol, Baud baud, ConnectFlag flags)
        {
            return new Channel(ecuFile);
        }
    }

    public class Message
    {
        public byte[] Data { get; private set; }

        public Message(byte[] data)
        {
            Data = data;
        }
    }

    public class GetMessageResults
    {
        public Message[] Messages { get; private set; }
        public ResultCode Result { get; private set; }

        public GetMessageResults(Message[] messages, ResultCode result)
        {
            Messages = messages;
            Result = result;
        }
    }

    public class Channel
    {
        private readonly string ecuFile;
        private readonly Queue<Message> received = new Queue<Message>();
        private int nodeAddress = -1;

        internal Channel(string ecuFile)
        {
            this.ecuFile = ecuFile;
        }

        public void SetConfig(Parameter parameter, int value)
        {
            if (parameter == Parameter.NODE_ADDRESS)
            {
                nodeAddress = value;
            }
        }

        public Message FastInit(Message request)
        {
            byte[] answer = EcuAnswer(request.Data);
            if (answer == null)
            {
                throw new TimeoutException("ERR_TIMEOUT: nothing answered the fast init");
            }
            return new Message(answer);
        }

        public void SendMessage(IEnumerable<byte> data)
        {
            byte[] answer = EcuAnswer(data.ToArray());
            if (answer != null)
            {
                received.Enqueue(new Message(answer));
            }
        }

        public GetMessageResults GetMessage()
        {
            if (received.Count == 0)
            {
                return new GetMessageResults(new Message[0], ResultCode.ERR_BUFFER_EMPTY);
            }
            return new GetMessageResults(new Message[] { received.Dequeue() }, ResultCode.STATUS_NOERROR);
        }

        // The ECU on the line: takes the ISO 14230 frame [80 + length, target, source, data...] and
        // answers back to its source; the interface hands the answer on only when it is addressed
        // to the NODE_ADDRESS that was set. Null when nothing comes back.
        private byte[] EcuAnswer(byte[] frame)
        {
            List<string> lines = File.ReadAllLines(ecuFile).Where(l => l.Trim() != "").ToList();
            if (lines.Count == 0 || frame.Length < 4)
            {
                return null;
            }
            byte target = frame[1];
            byte source = frame[2];
            byte[] request = frame.Skip(3).Take(frame[0] & 0x3F).ToArray();
            List<byte> reply = new List<byte>();
            if (request[0] == 0x81)
            {
                reply.AddRange(new byte[] { 0xC1, 0xEF, 0x8F });
            }
            else if (request[0] == 0x2E && request.Length > 3)
            {
                string key = ToHex(request.Take(3));
                lines.RemoveAll(l => ToHex(ParseHex(l.Split('=')[0])) == key);
                lines.Add(key + " = " + ToHex(request.Skip(3)));
                File.WriteAllLines(ecuFile, lines);
                reply.Add(0x6E);
                reply.AddRange(request.Skip(1).Take(2));
            }
            else
            {
                string stored = lines.FirstOrDefault(l => ToHex(ParseHex(l.Split('=')[0])) == ToHex(request));
                if (stored != null)
                {
                    reply.Add((byte)(request[0] + 0x40));
                    reply.AddRange(request.Skip(1));
                    reply.AddRange(ParseHex(stored.Substring(stored.IndexOf('=') + 1)));
                }
                else
                {
                    reply.AddRange(new byte[] { 0x7F, request[0], 0x31 });
                }
            }
            if (source != nodeAddress)
            {
                return null;
            }
            List<byte> answer = new List<byte> { (byte)(0x80 + reply.Count), source, target };
            answer.AddRange(reply);
            return answer.ToArray();
        }

        private static byte[] ParseHex(string text)
        {
            return text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToByte(s, 16)).ToArray();
        }

        private static string ToHex(IEnumerable<byte> bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }
    }
}
