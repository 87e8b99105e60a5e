// Stand-in for the outside replay-to-JSON converter: prints the JSON blocks of a replay file and,
// with -chat, its chat lines as one JSON object.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace wotrp2j
{
    static class Program
    {
        static readonly byte[] Key = { 0xDE, 0x72, 0xBE, 0xA0, 0xDE, 0x04, 0xBE, 0xB1, 0xDE, 0xFE, 0xBE, 0xEF, 0xDE, 0xAD, 0xBE, 0xEF };

        static void Main(string[] args)
        {
            if (!args.Contains("-c"))
                return;

            JObject result;
            try
            {
                result = Convert(args[0], args.Contains("-chat"));
            }
            catch (Exception ex)
            {
                result = new JObject { { "common", new JObject { { "status", "error" }, { "message", ex.Message } } } };
            }

            using (StreamWriter writer = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)))
            {
                writer.Write(result.ToString(Formatting.None));
            }
        }

        static JObject Convert(string file, bool withChat)
        {
            JObject common = new JObject { { "status", "ok" }, { "message", "" } };
            JObject result = new JObject { { "common", common } };

            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                reader.ReadUInt32();
                uint count = reader.ReadUInt32();
                for (int i = 1; i <= count; i++)
                {
                    JsonTextReader json = new JsonTextReader(new StringReader(Encoding.UTF8.GetString(ReadBytes(reader)))) { DateParseHandling = DateParseHandling.None };
                    JToken block = JToken.ReadFrom(json);
                    if (i == 1)
                    {
                        Add(result, "datablock_1", block);
                    }
                    else if (i == 2 && block is JArray && block.Count() == 3)
                    {
                        Add(result, "datablock_2", block);
                        if (block[0] is JObject && block[0]["common"] != null && block[0]["personal"] != null)
                            Add(result, "datablock_battle_result", block[0]);
                    }
                }

                if (withChat)
                    result["chat"] = ReadChat(reader);
            }
            return result;
        }

        static void Add(JObject result, string name, JToken block)
        {
            result["common"][name] = 1;
            result[name] = block;
        }

        static byte[] ReadBytes(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            byte[] bytes = reader.ReadBytes(length);
            if (bytes.Length < length)
                throw new EndOfStreamException();
            return bytes;
        }

        static string ReadChat(BinaryReader reader)
        {
            reader.ReadUInt32();
            byte[] data = ReadBytes(reader);
            Array.Resize(ref data, (data.Length + 7) / 8 * 8);

            BlowfishEngine blowfish = new BlowfishEngine();
            blowfish.Init(false, new KeyParameter(Key));
            for (int i = 0; i < data.Length; i += 8)
            {
                blowfish.ProcessBlock(data, i, data, i);
                for (int j = i; i > 0 && j < i + 8; j++)
                    data[j] ^= data[j - 8];
            }

            MemoryStream packets = new MemoryStream();
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
            {
                inflate.CopyTo(packets);
            }

            packets.Position = 0;
            BinaryReader packet = new BinaryReader(packets);
            StringBuilder chat = new StringBuilder();
            while (packets.Position + 12 <= packets.Length)
            {
                int length = packet.ReadInt32();
                uint type = packet.ReadUInt32();
                packet.ReadSingle();
                long next = packets.Position + length;
                if (type == 0x1F)
                {
                    if (chat.Length > 0)
                        chat.Append("<br/>");
                    foreach (byte b in ReadBytes(packet))
                        chat.Append(b < 0x80 ? ((char)b).ToString() : "\\x" + b.ToString("x2"));
                }
                packets.Position = next;
            }
            return chat.ToString();
        }
    }
}
