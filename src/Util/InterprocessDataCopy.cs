/*
 * Copies string arrays between processes on the local machine over named pipes. The receiver adds
 * channel names, hooks DataReceived and calls Listen, which starts one background thread per
 * channel; each thread serves one client at a time in an endless loop. A sender writes an Int32
 * count, each string with BinaryWriter's length prefix, and then a wait flag. When the flag is
 * set, the receiver writes back one byte after its handler returns, so Send blocks until the data
 * has been handled. Only channels added before Listen get a thread.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Collections.Generic;

namespace Quest.Toad.Util.InterprocessDataCopy
{
    public delegate void DataReceivedHandler(string channel, string[] data);

    /// <summary>
    /// Copies string data between processes over named channels (named pipes).
    /// </summary>
    public sealed class InterprocessDataCopy
    {
        public InterprocessDataCopy()
        {
            // The collection keeps the owner, so every channel made through it reports back to
            // this object.
            Channels = new ChannelCollection(this);
        }

        public ChannelCollection Channels { get; private set; }

        /// <summary>
        /// Raised on a background thread for data that arrives on a channel that listens.
        /// </summary>
        public event DataReceivedHandler DataReceived;

        /// <summary>
        /// Takes data sent on every channel added.
        /// </summary>
        public void Listen()
        {
            foreach (Channel channel in Channels)
            {
                // Background threads don't keep the process alive once the foreground threads end.
                Thread thread = new Thread(channel.Listen) { IsBackground = true, Name = channel.Name };
                thread.Start();
            }
        }

        internal void OnDataReceived(string channel, string[] data)
        {
            // Copying to a local keeps a handler that is removed on another thread from going null
            // between the check and the call.
            DataReceivedHandler handler = DataReceived;
            if (handler != null)
            {
                handler(channel, data);
            }
        }
    }

    public sealed class ChannelCollection : IEnumerable<Channel>
    {
        /// <summary>
        /// Keyed by name: Add throws on a duplicate name and the indexer throws on an unknown one.
        /// </summary>
        private readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>();
        private readonly InterprocessDataCopy owner;

        internal ChannelCollection(InterprocessDataCopy owner)
        {
            this.owner = owner;
        }

        public Channel this[string name]
        {
            get { return channels[name]; }
        }

        public void Add(string name)
        {
            channels.Add(name, new Channel(owner, name));
        }

        public IEnumerator<Channel> GetEnumerator()
        {
            return channels.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Channel
    {
        /// <summary>
        /// In milliseconds.
        /// </summary>
        private const int ConnectTimeout = 1000;
        private readonly InterprocessDataCopy owner;

        internal Channel(InterprocessDataCopy owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Sends the data to the process that listens on this channel; with wait, returns once that
        /// process has taken it. Returns how many processes took the data: 0 where none listens.
        /// </summary>
        public int Send(string[] data, bool wait)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", Name, PipeDirection.InOut))
            {
                try
                {
                    // With no listener, Connect fails within about a second, and Send returns 0
                    // instead of throwing.
                    pipe.Connect(ConnectTimeout);
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException)
                {
                    return 0;
                }

                // For data {"a", "b"} sent with wait, the stream carries the Int32 2, "a" and "b"
                // each with its length prefix, and then a true byte.
                BinaryWriter writer = new BinaryWriter(pipe);
                writer.Write(data.Length);
                Array.ForEach(data, writer.Write);
                writer.Write(wait);
                writer.Flush();
                if (wait)
                {
                    // Blocks until the listener writes its byte, which happens only after its
                    // handler has returned.
                    pipe.ReadByte();
                }

                // A client pipe connects to just one server, so a completed send always counts 1.
                return 1;
            }
        }

        internal void Listen()
        {
            while (true)
            {
                // Only one server instance may exist per name, so a new one is made on each pass
                // once the last has been disposed.
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(Name, PipeDirection.InOut, 1))
                {
                    pipe.WaitForConnection();
                    BinaryReader reader = new BinaryReader(pipe);
                    // Reads the fields in the same order Send writes them.
                    string[] data = new string[reader.ReadInt32()];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = reader.ReadString();
                    }

                    bool wait = reader.ReadBoolean();
                    // The handler runs on this listener thread, and the sender's acknowledgement
                    // waits until it has finished.
                    owner.OnDataReceived(Name, data);
                    if (wait)
                    {
                        pipe.WriteByte(1);
                        // Waits until the sender has read the byte, so disposing the pipe doesn't
                        // drop it.
                        pipe.WaitForPipeDrain();
                    }
                }
            }
        }
    }
}
