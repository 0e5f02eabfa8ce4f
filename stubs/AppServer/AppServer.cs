// Stand-in for the application server that serves IWorkflowServiceContract, which can't be had here
// with the database behind it. It speaks the net.tcp wire protocol itself, in its plainest form
// (.NET Message Framing without security, binary session encoding), and keeps its data in memory.
// Run it as: dotnet run --project stubs/AppServer -- <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using KWfRcansBD.ServiceReference;

namespace AppServer
{
    public class AppServer
    {
        const string Ns = "http://kactus";
        const string FaultAction = "http://www.w3.org/2005/08/addressing/soap/fault";

        // Shared by all sessions.
        internal readonly Dictionary<string, WorkflowService.Provider> Providers = new Dictionary<string, WorkflowService.Provider>();
        internal int Logins;

        readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;

        static void Main(string[] args)
        {
            new AppServer().Start(int.Parse(args[0]));
            Console.WriteLine("Listening on net.tcp://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on 127.0.0.1 at the port (0 for any free one) and returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var accepting = listener;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await accepting.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    lock (clients) clients.Add(client);
                    _ = Task.Run(() => Serve(client));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Stops listening and closes every open connection, dropping their sessions.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }

        void Serve(TcpClient client)
        {
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var service = new WorkflowService(this);
            try
            {
                var stream = client.GetStream();
                // Preamble: version (2 bytes), mode (1), via (sized), known encoding (1), then its end.
                for (int record; (record = stream.ReadByte()) != 0x0C;)
                {
                    if (record < 0)
                        return;
                    // Every record other than version and via is skipped as one byte, so the mode
                    // and encoding values are never checked; a WCF net.tcp listener answers an
                    // unsupported mode or encoding with a fault record instead of the
                    // acknowledgement.
                    stream.ReadExactly(new byte[record == 0x00 ? 2 : record == 0x02 ? ReadSize(stream) : 1]);
                }
                stream.WriteByte(0x0B);
                int next;
                while ((next = stream.ReadByte()) == 0x06)
                {
                    var bytes = new byte[ReadSize(stream)];
                    stream.ReadExactly(bytes);
                    var reply = encoder.WriteMessage(Dispatch(service, encoder.ReadMessage(new ArraySegment<byte>(bytes), buffers)), int.MaxValue, buffers);
                    var sized = new MemoryStream();
                    sized.WriteByte(0x06);
                    WriteSize(sized, reply.Count);
                    sized.Write(reply.Array, reply.Offset, reply.Count);
                    buffers.ReturnBuffer(reply.Array);
                    stream.Write(sized.ToArray());
                }
                if (next == 0x07)
                    stream.WriteByte(0x07);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The connection was closed.
            }
            finally
            {
                client.Close();
                lock (clients) clients.Remove(client);
            }
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0, b = 0x80; (b & 0x80) != 0; shift += 7)
            {
                b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
            }
            return size;
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size & 0x7F | 0x80));
            stream.WriteByte((byte)size);
        }

        /// <summary>
        /// Calls the contract operation whose Action the request names, with the parameters read from
        /// its body, and answers with its result and its out and ref parameters, or with a fault.
        /// </summary>
        Message Dispatch(WorkflowService service, Message request)
        {
            var operation = typeof(IWorkflowServiceContract).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            var parameters = operation.GetParameters();
            var args = new object[parameters.Length];
            using (var body = request.GetReaderAtBodyContents())
            {
                body.ReadStartElement(operation.Name, Ns);
                foreach (var p in parameters.Where(p => !p.IsOut))
                    args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
            }
            Console.WriteLine(operation.Name + "(" + string.Join(", ", args.Select(Show)) + ")");
            Message reply;
            try
            {
                if (operation.Name != "ProgramLogin" && service.User == null)
                    throw new InvalidOperationException("Falta el inicio de sesión: llame primero a ProgramLogin");
                object result;
                lock (Providers)
                    result = operation.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, operation.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Body(writer =>
                {
                    writer.WriteStartElement(operation.Name + "Response", Ns);
                    if (operation.ReturnType != typeof(void))
                        Serializer(operation.ReturnType, operation.Name + "Result").WriteObject(writer, result);
                    foreach (var p in parameters.Where(p => p.ParameterType.IsByRef))
                        Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                    writer.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                var text = e is TargetInvocationException ? e.InnerException.Message : e.Message;
                reply = Message.CreateMessage(request.Version, FaultCode.CreateSenderFaultCode(null), text, FaultAction);
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        static string Show(object value)
        {
            return value is object[] items ? "[" + string.Join(", ", items.Select(Show)) + "]" : value?.ToString() ?? "null";
        }

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
