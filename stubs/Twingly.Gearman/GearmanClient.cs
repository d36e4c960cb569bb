/*
 * Stand-in for the Twingly.Gearman client library, which is not available here. It speaks the
 * Gearman binary protocol over TCP: SubmitJob sends SUBMIT_JOB (a foreground job) to the first
 * server that accepts a connection and blocks until WORK_COMPLETE, collecting any WORK_DATA before
 * it. WORK_FAIL, WORK_EXCEPTION and ERROR end the call with an exception; other packets are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Twingly.Gearman
{
    public delegate byte[] DataSerializer<T>(T data);

    public delegate T DataDeserializer<T>(byte[] data);

    /// <summary>
    /// Gearman 客户端
    /// </summary>
    public class GearmanClient
    {
        private const int SubmitJobType = 7;
        private const int JobCreated = 8;
        private const int WorkComplete = 13;
        private const int WorkFail = 14;
        private const int Error = 19;
        private const int WorkException = 25;
        private const int WorkData = 28;
        private readonly List<KeyValuePair<string, int>> servers = new List<KeyValuePair<string, int>>();

        public GearmanClient()
        {
        }

        public void AddServer(string host, int port)
        {
            servers.Add(new KeyValuePair<string, int>(host, port));
        }

        /// <summary>
        /// 提交前台任务并等待结果
        /// </summary>
        public TResult SubmitJob<TArg, TResult>(string functionName, TArg arg, DataSerializer<TArg> argumentSerializer, DataDeserializer<TResult> resultDeserializer)
        {
            using (TcpClient client = Connect())
            {
                NetworkStream stream = client.GetStream();
                byte[] head = Encoding.UTF8.GetBytes(functionName + "\0" + Guid.NewGuid().ToString("N") + "\0");
                byte[] workload = argumentSerializer(arg);
                byte[] data = new byte[head.Length + workload.Length];
                head.CopyTo(data, 0);
                workload.CopyTo(data, head.Length);
                WritePacket(stream, SubmitJobType, data);
                MemoryStream result = new MemoryStream();
                while (true)
                {
                    int type;
                    byte[] body = ReadPacket(stream, out type);
                    switch (type)
                    {
                        case WorkData:
                        case WorkComplete:
                            int start = Array.IndexOf(body, (byte)0) + 1;
                            result.Write(body, start, body.Length - start);
                            if (type == WorkComplete)
                            {
                                return resultDeserializer(result.ToArray());
                            }
                            break;
                        case WorkFail:
                            throw new InvalidOperationException("Gearman job failed: " + functionName);
                        case WorkException:
                        case Error:
                            throw new InvalidOperationException("Gearman error: " + Encoding.UTF8.GetString(body).Replace('\0', ' '));
                    }
                }
            }
        }

        private TcpClient Connect()
        {
            foreach (KeyValuePair<string, int> server in servers)
            {
                try
                {
                    return new TcpClient(server.Key, server.Value);
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException("No Gearman server could be reached.");
        }

        private static void WritePacket(Stream stream, int type, byte[] data)
        {
            byte[] packet = new byte[12 + data.Length];
            Encoding.ASCII.GetBytes("\0REQ").CopyTo(packet, 0);
            WriteInt(packet, 4, type);
            WriteInt(packet, 8, data.Length);
            data.CopyTo(packet, 12);
            stream.Write(packet, 0, packet.Length);
        }

        private static byte[] ReadPacket(Stream stream, out int type)
        {
            byte[] header = ReadExactly(stream, 12);
            type = ReadInt(header, 4);
            return ReadExactly(stream, ReadInt(header, 8));
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(data, done, count - done);
                if (n == 0)
                {
                    throw new IOException("Gearman server closed the connection.");
                }
                done += n;
            }
            return data;
        }

        private static void WriteInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        private static int ReadInt(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    /// <summary>
    /// 常用的序列化方法
    /// </summary>
    public static class Serializers
    {
        public static byte[] UTF8StringSerialize(string data)
        {
            return Encoding.UTF8.GetBytes(data);
        }

        public static string UTF8StringDeserialize(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
