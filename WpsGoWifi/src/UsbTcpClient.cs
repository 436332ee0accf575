/*
 * Keeps one TCP connection to a server, sends UTF-8 text to it and raises an event for each
 * complete JSON object it receives. ConnectAsync races the connect against a timeout and, on
 * success, opens the stream and starts ReadMessage on a thread-pool task. That loop reads whatever
 * bytes are buffered and decodes them with a decoder that keeps its state across reads. It appends
 * the text to pending and cuts complete objects out with TakeMessage. A closed socket or read
 * error sets isConnected false and raises ServerDisconnected unless Dispose set isDisposed first.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading;

namespace WpsGoWifi
{
    class UsbTcpClient
    {
        const int connectTimeoutMs = 3000;

        TcpClient tcpClient;
        bool isConnected;
        bool isDisposed;
        NetworkStream stream;
        // Text read but not yet handed on: a message split between reads waits here for its
        // end, and the decoder keeps a multibyte character split between reads.
        readonly StringBuilder pending = new StringBuilder();
        readonly Decoder decoder = Encoding.UTF8.GetDecoder();

        /// <summary>
        /// Raised from the read-loop thread, not the caller's thread, when the socket closes or a
        /// read throws.
        /// </summary>
        public event EventHandler ServerDisconnected;
        /// <summary>
        /// Raised on the read-loop thread once per complete JSON object, with the object's text as
        /// the argument.
        /// </summary>
        public event EventHandler<string> ServerMessage;

        public async Task<bool> ConnectAsync(string address, int port, int timeoutMs = connectTimeoutMs)
        {
            if(isConnected)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "isConnected is aready true!");
                return true;
            }

            try
            {
                Console.WriteLine($"Connecting {address}...");
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"Connecting to {address}:{port}...");

                tcpClient = new TcpClient();

                // A zero or negative timeout falls back to the 3000 ms default.
                if (timeoutMs <= 0)
                {
                    timeoutMs = connectTimeoutMs;
                }

                Task cancelTask = Task.Delay(timeoutMs);
                Task connectTask = tcpClient.ConnectAsync(address, port);
                await Task.WhenAny(connectTask, cancelTask);
                // If the delay has finished by this check, even when the connect finished too, the
                // attempt counts as a timeout and returns false without awaiting the connect task.
                if (cancelTask.IsCompleted)
                {
                    cancelTask.Dispose();
                    Console.WriteLine($"TCP connect timeout {timeoutMs} ms.");
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"TCP connect timeout {timeoutMs} ms.");
                    return false;
                }

                // WhenAny does not rethrow a failed connect, so a refused connection shows up here
                // as Connected being false rather than as a SocketException.
                if(tcpClient.Connected)
                {
                    Console.WriteLine("Connected!");

                    stream = new NetworkStream(tcpClient.Client);
                    // -1 makes reads block with no timeout, so the read loop waits for data
                    // instead of throwing on idle.
                    stream.ReadTimeout = -1;

                    // Must be set before StartReadLoop, which refuses to start, and whose loop
                    // exits at once, while isConnected is false.
                    isConnected = true;
                    StartReadLoop();

                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connected.");
                    return true;
                }

                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Task complete but not connected.");
                return false;
            }
            catch(SocketException ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Connecting SocketException: " + ex.Message);
                return false;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Connecting error: " + ex.Message);
                return false;
            }
        }

        public bool SendRequest(string data)
        {
            if (!isConnected || stream == null)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "SendRequest fail because isConnected is false.");
                return false;
            }

            try
            {
                byte[] requestData = Encoding.UTF8.GetBytes(data);
                stream.Write(requestData, 0, requestData.Length);

                // 立即清除資料緩衝
                stream.Flush();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "SendRequest() error: " + ex.Message);
                return false;
            }

            Console.WriteLine("SendRequest success.");
            Console.WriteLine(data);
            return true;
        }

        private bool StartReadLoop()
        {
            if (!isConnected) return false;

            // The loop runs on a thread-pool task, and the method returns without waiting for it.
            Task.Run(new Action(ReadMessage));
            Console.WriteLine("StartReadLoop");
            return true;
        }

        private void ReadMessage()
        {
            while (isConnected && stream != null)
            {
                if (!tcpClient.Connected)
                {
                    isConnected = false;
                    Console.WriteLine("Server disconnected.");
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Tcp client is disconnected.");
                    ServerDisconnected?.Invoke(null, null);
                    return;
                }

                try
                {
                    string data = ReadData(stream);
                    // A null or empty read means no bytes arrived; the short sleep keeps the loop
                    // from spinning.
                    if (string.IsNullOrEmpty(data))
                    {
                        Thread.Sleep(10);
                        continue;
                    }

                    // One event per complete message, however the reads cut them.
                    pending.Append(data);
                    string message;
                    while ((message = TakeMessage()) != null)
                    {
                        Console.WriteLine("Message: " + message);
                        ServerMessage?.Invoke(this, message);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "ReadMessage() error: " + ex.Message + $", isDisposed={isDisposed}");
                    // Clearing the flag ends the while loop after this pass, so an error stops
                    // reading for good.
                    isConnected = false; // 強制中斷
                    if(!isDisposed)
                        ServerDisconnected?.Invoke(this, null);
                }
            }
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ReadMessage() end.");
        }

        private string ReadData(NetworkStream networkStream)
        {
            byte[] buf = new byte[1024];
            int count = 0;
            using (MemoryStream memory = new MemoryStream())
            {
                // Poll reports readable both when data is waiting and when the peer closed;
                // readable with nothing available means closed, and the exception is turned into a
                // disconnect by ReadMessage.
                if (tcpClient.Client.Poll(1, SelectMode.SelectRead) && tcpClient.Client.Available == 0)
                {
                    throw new EndOfStreamException("TCP socket was closed.");
                }

                do
                {
                    // Reads until no more bytes are buffered, so one message split across reads
                    // may be returned as two, and two messages may be returned as one;
                    // ReadMessage puts them together again.
                    int readSize = networkStream.Read(buf, 0, buf.Length);
                    if (readSize < 0)
                    {
                        throw new EndOfStreamException("End of stream reached.");
                    }
                    count += readSize;
                    memory.Write(buf, 0, readSize);
                }
                while (networkStream.DataAvailable);

                // A zero-byte read leaves count at 0 and returns null, and the next pass's Poll
                // check then reports the closed socket.
                if (count > 0)
                {
                    // Decodes as UTF-8, matching the encoding SendRequest uses.
                    byte[] bytes = memory.ToArray();
                    // The decoder holds a trailing partial character: if a read ends after the
                    // first byte of the two-byte "é", no char is produced now and "é" comes out
                    // with the next read.
                    char[] chars = new char[decoder.GetCharCount(bytes, 0, bytes.Length)];
                    decoder.GetChars(bytes, 0, bytes.Length, chars, 0);
                    return new string(chars);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Takes the first complete JSON object out of pending, or returns null while it is
        /// still incomplete. Braces inside strings do not count.
        /// </summary>
        private string TakeMessage()
        {
            // Scans from the start each call, tracking brace depth outside strings; for pending
            // {"a":"}"}{"b" the object closes at index 8, so {"a":"}"} is returned and {"b" stays
            // for later.
            int depth = 0;
            bool inString = false, escaped = false;
            for (int i = 0; i < pending.Length; i++)
            {
                char c = pending[i];
                if (inString)
                {
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = true;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '{') depth++;
                else if (c == '}' && --depth == 0)
                {
                    // Anything before the first brace, such as whitespace between objects, is
                    // returned as part of this message.
                    string message = pending.ToString(0, i + 1);
                    pending.Remove(0, i + 1);
                    return message;
                }
            }
            return null;
        }

        private static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            // Pinning stops the garbage collector from moving the array while Marshal copies from
            // its address; the array must hold at least the marshaled size of T.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(
                    handle.AddrOfPinnedObject(),
                    typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public void Dispose()
        {
            Console.WriteLine("TCP Dispose...");
            // Set first so the read loop stops and its exception path skips the disconnect
            // event.
            isDisposed = true;
            isConnected = false;
            // Closing the stream makes a Read blocked in the loop throw, and the catch there sees
            // isDisposed and skips the event.
            stream?.Close();
            stream = null;
            tcpClient?.Close();
            ((IDisposable)tcpClient)?.Dispose();
            tcpClient = null;
            Console.WriteLine("TCP Dispose... done.");
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            // Entries go to Tcp{yyyyMMdd}.log, and only if the configured level allows them.
            WpsGoWifi.Logger.WriteLog("Tcp", level, log);
        }
    }
}
