// Stand-in for the application server, which can't be had here: it serves the IKNmCtaCoWCF contract
// over net.tcp on the loopback address, doing the server side of the framing itself with the public
// classes of the WCF client packages. One connection is one session, with its own ServicioAplicacion.
namespace AppServer
{
    using System;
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
    using KNmCtaCoBD.ServiceReference;
    using Microsoft.Data.Sqlite;

    public class ServidorAplicacion : IDisposable
    {
        static readonly string Espacio = typeof(IKNmCtaCoWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;

        readonly TcpListener escucha;

        readonly int segundosInactividad;

        readonly Action<string> registrar;

        readonly SqliteConnection baseDatos = new SqliteConnection("Data Source=:memory:");

        /// <summary>
        /// Listens on the loopback address at puerto (0 = a free one). A session that brings no
        /// message for segundosInactividad seconds is aborted (0 = no limit).
        /// </summary>
        public ServidorAplicacion(int puerto, int segundosInactividad, Action<string> registrar)
        {
            this.segundosInactividad = segundosInactividad;
            this.registrar = registrar;
            baseDatos.Open();
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            Task.Run(Aceptar);
        }

        public int Puerto { get; }

        async Task Aceptar()
        {
            try
            {
                while (true)
                {
                    var conexion = await escucha.AcceptTcpClientAsync();
                    new Thread(() => Atender(conexion)) { IsBackground = true }.Start();
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        void Atender(TcpClient conexion)
        {
            using (conexion)
            using (var red = conexion.GetStream())
            {
                conexion.NoDelay = true;
                try
                {
                    if (segundosInactividad > 0)
                        red.ReadTimeout = segundosInactividad * 1000;
                    // Preamble: version, mode, via and encoding records up to the preamble end.
                    for (int registro = red.ReadByte(); registro != 0x0C; registro = red.ReadByte())
                    {
                        if (registro == 0x00) Leer(red, 2);
                        else if (registro == 0x01 || registro == 0x03) Leer(red, 1);
                        else if (registro == 0x02) Leer(red, LeerTamano(red));
                        else return;
                    }
                    red.WriteByte(0x0B);
                    var codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    var memoria = BufferManager.CreateBufferManager(0, int.MaxValue);
                    var servicio = new ServicioAplicacion(baseDatos);
                    // Sized envelopes until the end record.
                    for (int registro = red.ReadByte(); registro == 0x06; registro = red.ReadByte())
                    {
                        var pedido = codificador.ReadMessage(new ArraySegment<byte>(Leer(red, LeerTamano(red))), memoria, codificador.ContentType);
                        var respuesta = codificador.WriteMessage(Responder(servicio, pedido), int.MaxValue, memoria);
                        red.WriteByte(0x06);
                        for (uint resto = (uint)respuesta.Count; ; resto >>= 7)
                        {
                            red.WriteByte((byte)(resto < 0x80 ? resto : (resto & 0x7F) | 0x80));
                            if (resto < 0x80) break;
                        }
                        red.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                        memoria.ReturnBuffer(respuesta.Array);
                    }
                    red.WriteByte(0x07);
                }
                catch (IOException)
                {
                    // Idle past the limit, or the client went away: the session is aborted.
                    conexion.Client.Close(0);
                }
            }
        }

        static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        static byte[] Leer(Stream red, int tamano)
        {
            var datos = new byte[tamano];
            red.ReadExactly(datos);
            return datos;
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Espacio, new[] { typeof(object[]) });
        }

        Message Responder(ServicioAplicacion servicio, Message pedido)
        {
            var accion = pedido.Headers.Action;
            var metodo = typeof(IKNmCtaCoWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == accion);
            var parametros = metodo.GetParameters();
            var argumentos = new object[parametros.Length];
            Message respuesta;
            try
            {
                using (var lector = pedido.GetReaderAtBodyContents())
                {
                    lector.ReadStartElement(metodo.Name, Espacio);
                    foreach (var p in parametros.Where(p => !p.IsOut))
                        argumentos[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
                }
                registrar($"{metodo.Name} usuario={servicio.Usuario} empresa={servicio.Empresa} programa={servicio.Programa}: {string.Join(", ", argumentos.Select(Texto))}");
                if (servicio.Usuario == null && metodo.Name != nameof(IKNmCtaCoWCF.ProgramLogin))
                    throw new InvalidOperationException("La sesión no ha ingresado: ejecute ProgramLogin");
                var resultado = metodo.Invoke(servicio, argumentos);
                respuesta = Message.CreateMessage(pedido.Version, accion + "Response", new Cuerpo(metodo, resultado, argumentos));
            }
            catch (Exception e)
            {
                var causa = (e as TargetInvocationException)?.InnerException ?? e;
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Sender"), causa.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        static string Texto(object valor)
        {
            return valor is object[] arreglo ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : Convert.ToString(valor);
        }

        /// <summary>
        /// The reply body: {method}Response holding {method}Result (unless void), then every ref
        /// and out parameter in order.
        /// </summary>
        class Cuerpo : BodyWriter
        {
            readonly MethodInfo metodo;

            readonly object resultado;

            readonly object[] argumentos;

            public Cuerpo(MethodInfo metodo, object resultado, object[] argumentos) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.argumentos = argumentos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Espacio);
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                foreach (var p in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializador(p.ParameterType, p.Name).WriteObject(escritor, argumentos[p.Position]);
                escritor.WriteEndElement();
            }
        }

        public void Dispose()
        {
            escucha.Stop();
            baseDatos.Dispose();
        }
    }
}
