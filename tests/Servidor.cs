namespace KNmCtaCoBD.Tests
{
    using System;
    using System.Collections.Concurrent;
    using AppServer;
    using Xunit;

    /// <summary>
    /// The stand-in application server in-process on a free port, with the lines it logs.
    /// </summary>
    public class Servidor : IDisposable
    {
        public readonly ConcurrentQueue<string> Registro = new ConcurrentQueue<string>();

        readonly ServidorAplicacion servidor;

        public Servidor() : this(0) { }

        internal Servidor(int segundosInactividad)
        {
            servidor = new ServidorAplicacion(0, segundosInactividad, Registro.Enqueue);
        }

        public string Puerto => servidor.Puerto.ToString();

        /// <summary>A client as a COM client sets it up: Set_Appserver, then ProgramLogin.</summary>
        public KNmCtaCo Cliente(string usuario)
        {
            var cliente = new KNmCtaCo();
            cliente.Set_Appserver("localhost", Puerto);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { usuario }, out _, out _));
            return cliente;
        }

        public void Dispose()
        {
            servidor.Dispose();
        }
    }
}
