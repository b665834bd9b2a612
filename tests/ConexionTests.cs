/*
 * Checks that a call to a port where nothing listens fails with a COMException. The message must
 * name the endpoint-not-found exception and then give the idle-timeout text.
 */
namespace KNmCtaCoBD.Tests
{
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using Xunit;

    public class ConexionTests
    {
        [Fact]
        public void SinServidorLaLlamadaDevuelveElMensajeDeInactividad()
        {
            // Port 0 lets the system pick a free port. The listener stops right away, so no server
            // should be on that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            var puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();

            var cliente = new KNmCtaCo();
            cliente.Set_Appserver("localhost", puerto.ToString());
            var e = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("System.ServiceModel.EndpointNotFoundException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }
    }
}
