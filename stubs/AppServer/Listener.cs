// Stand-in for the application server: a net.tcp listener (.NET Message Framing, duplex session,
// binary encoding with session, no security) that hands each request to an AppServerService.
namespace AppServer
{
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
    using System.Xml;
    using KNmSurelBD.ServiceReference;

    /// <summary>
    /// Listens on host:port for the service name given; one AppServerService a session.
    /// </summary>
    public class Listener : IDisposable
    {
        private const string Ns = "http://kactus";
        private readonly TcpListener listener;
        private readonly string via;
        private readonly TextWriter log;
        private readonly List<TcpClient> sesiones = new List<TcpClient>();

        public Listener(string hostPort, string service, TextWriter log)
        {
            string[] partes = hostPort.Split(':');
            listener = new TcpListener(Dns.GetHostAddresses(partes[0])[0], int.Parse(partes[1]));
            listener.Start();
            via = "/" + service;
            this.log = TextWriter.Synchronized(log);
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The port listened on, the one given or the one the system chose for 0.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    lock (sesiones)
                        sesiones.Add(cliente);
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        private void Atender(TcpClient cliente)
        {
            try
            {
                Stream red = cliente.GetStream();
                BinaryReader lector = new BinaryReader(red);
                BinaryWriter escritor = new BinaryWriter(red);
                // Preamble: version 1.0, duplex mode, via, binary session encoding, end.
                lector.ReadBytes(6);
                string destino = lector.ReadString();
                // These three bytes, like the six read before the via, are skipped unread at fixed
                // lengths; a WCF net.tcp listener checks the version, mode and encoding records
                // and answers a mismatch with a framing fault.
                lector.ReadBytes(3);
                if (!new Uri(destino).AbsolutePath.Equals(via, StringComparison.OrdinalIgnoreCase))
                {
                    escritor.Write((byte)0x08);
                    escritor.Write("http://schemas.microsoft.com/ws/2006/05/framing/faults/EndpointNotFound");
                    return;
                }
                escritor.Write((byte)0x0B);

                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(1 << 20, int.MaxValue);
                AppServerService servicio = new AppServerService();
                // Sized envelopes until the client's end record (0x07).
                while (lector.ReadByte() == 0x06)
                {
                    int largo = lector.Read7BitEncodedInt();
                    byte[] datos = buffers.TakeBuffer(largo);
                    red.ReadExactly(datos, 0, largo);
                    Message peticion = encoder.ReadMessage(new ArraySegment<byte>(datos, 0, largo), buffers);
                    ArraySegment<byte> salida = encoder.WriteMessage(Despachar(servicio, peticion), int.MaxValue, buffers);
                    escritor.Write((byte)0x06);
                    escritor.Write7BitEncodedInt(salida.Count);
                    escritor.Write(salida.Array, salida.Offset, salida.Count);
                    buffers.ReturnBuffer(salida.Array);
                }
                escritor.Write((byte)0x07);
            }
            catch (Exception)
            {
                // The client dropped the connection, or the listener was stopped.
            }
            finally
            {
                cliente.Close();
                lock (sesiones)
                    sesiones.Remove(cliente);
            }
        }

        /// <summary>
        /// Calls the operation whose Action the request carries, with the parameters read from its
        /// body, and builds the reply: the result, then the out and ref parameters in order.
        /// </summary>
        private Message Despachar(AppServerService servicio, Message peticion)
        {
            // An Action that matches no operation makes First throw, which ends the session with
            // no reply; a WCF service answers with an ActionNotSupported fault instead.
            MethodInfo metodo = typeof(IAppServerService).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            string replyAction = metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            XmlDictionaryReader cuerpo = peticion.GetReaderAtBodyContents();
            cuerpo.ReadStartElement(metodo.Name, Ns);
            foreach (ParameterInfo p in parametros.Where(p => !p.IsOut))
                valores[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(cuerpo);
            log.WriteLine(metodo.Name + " " + string.Join(" ", valores.Where((v, i) => !parametros[i].IsOut).Select(Texto)));

            Message respuesta;
            try
            {
                object resultado = metodo.Invoke(servicio, valores);
                respuesta = Message.CreateMessage(peticion.Version, replyAction, new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                    foreach (ParameterInfo p in parametros.Where(p => p.ParameterType.IsByRef))
                        Serializador(p.ParameterType, p.Name).WriteObject(escritor, valores[p.Position]);
                    escritor.WriteEndElement();
                }));
            }
            catch (TargetInvocationException ex)
            {
                // Here the message of any exception the operation throws goes back as a Sender
                // fault, whereas WCF does so only for FaultException and otherwise sends a generic
                // fault unless exception details are enabled.
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Sender"), ex.InnerException.Message, replyAction);
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(",", arreglo.Select(Texto)) + "}";
        }

        /// <summary>
        /// Stops listening and closes the sessions still open, as a server restart does.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
            lock (sesiones)
                sesiones.ForEach(c => c.Close());
        }

        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                escribir(writer);
            }
        }
    }
}
