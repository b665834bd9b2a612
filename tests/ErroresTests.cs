/*
 * Runs KNmCtaCo against the in-process test server and checks how failures reach a COM caller. A
 * server fault arrives as a COMException with the server's own text, and a refused login arrives
 * as a return value of 1 with an error string. After a dropped session, one test expects the call
 * to be repeated after a fresh ProgramLogin, which it counts in the server's log. Another test
 * expects the drop to reach the caller instead. Servidor(1) makes the server abort a session after
 * one second without a message, and the 2.5-second sleeps go past that limit.
 */
namespace KNmCtaCoBD.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>Failures as the COM caller sees them: faults, refused logins, dropped sessions.</summary>
    public class ErroresTests
    {
        /// <summary>
        /// This text follows the exception's type name in the COM message when a session was
        /// dropped or a call timed out.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        [Fact]
        public void LaFallaDelServidorLlegaConSuTexto()
        {
            using (var servidor = new Servidor())
            {
                var cliente = servidor.Cliente("ana");
                object parametros = DBNull.Value, dueno = null;
                // No table named nada exists, so the server's provider check throws, and its text
                // arrives unchanged as the COM message.
                var e = Assert.Throws<COMException>(() => cliente.AS_GetRecords("nada", -1, out _, 0, "", ref parametros, ref dueno));
                Assert.Equal("El proveedor nada no existe", e.Message);

                // This second client never calls ProgramLogin, so the server refuses its first
                // operation.
                var sinIngreso = new KNmCtaCo();
                sinIngreso.Set_Appserver("localhost", servidor.Puerto);
                e = Assert.Throws<COMException>(() => sinIngreso.BuscarFechaServidor());
                Assert.Equal("La sesión no ha ingresado: ejecute ProgramLogin", e.Message);
            }
        }

        [Fact]
        public void ElIngresoRechazadoDevuelveUnoYElError()
        {
            using (var servidor = new Servidor())
            {
                var cliente = new KNmCtaCo();
                cliente.Set_Appserver("localhost", servidor.Puerto);
                // An empty user name is refused. The test expects 1 and the server's reason.
                Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out _, out string error));
                Assert.Equal("Usuario no informado", error);
            }
        }

        [Fact]
        public void TrasLaCaidaLaLlamadaSeRepiteConElMismoUsuario()
        {
            using (var servidor = new Servidor(1))
            {
                var cliente = servidor.Cliente("eva");
                cliente.EjecutarSQL(new object[] { "create table t_caida (id integer)" }, out _, out _);
                cliente.EjecutarSQL(new object[] { "insert into t_caida values (7), (8)" }, out _, out _);
                // After 2.5 seconds the server has aborted this idle session, so the next call
                // meets a dropped channel.
                Thread.Sleep(2500);
                object parametros = DBNull.Value, dueno = null;
                var filas = cliente.AS_GetRecords("t_caida", -1, out _, 0, "", ref parametros, ref dueno);
                Assert.Equal(new object[] { new object[] { 7L }, new object[] { 8L } }, filas);
                // Two logins are expected: one from Cliente and one from logging in again after
                // the drop. The read reaches the server once, still as eva.
                Assert.Equal(2, servidor.Registro.Count(l => l.StartsWith("ProgramLogin ")));
                Assert.Equal(1, servidor.Registro.Count(l => l.StartsWith("AS_GetRecords usuario=eva ")));
            }
        }

        [Fact]
        public void SinReintentoLaCaidaLlegaAlLlamador()
        {
            using (var servidor = new Servidor(1))
            {
                var cliente = servidor.Cliente("eva");
                Thread.Sleep(2500);
                // Here the drop is expected to surface: the message is an exception type name
                // followed directly by the idle text.
                var e = Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out _));
                Assert.EndsWith("Exception" + Inactividad, e.Message);
                object parametros = null, dueno = null;
                // The next call on the same client also fails, but its message doesn't carry the
                // idle text.
                e = Assert.Throws<COMException>(() => cliente.AS_Execute("t", "select 1", ref parametros, ref dueno));
                Assert.DoesNotContain(Inactividad, e.Message);
                // A single login in the log shows that this client did not log in again.
                Assert.Single(servidor.Registro, l => l.StartsWith("ProgramLogin "));
                // Dispose must not throw, even though the session behind the channel is gone.
                Assert.Null(Record.Exception(() => cliente.Dispose()));
            }
        }

        [Fact]
        public void UnaEsperaVencidaNoRepiteLaEscritura()
        {
            using (var servidor = new Servidor())
            {
                var ocupado = servidor.Cliente("ana");
                ocupado.EjecutarSQL(new object[] { "create table t_espera (id integer)" }, out _, out _);
                // While another session's long query holds the database, the write waits on the
                // server past the client's timeout and is applied there afterwards.
                void Escribir(Action<KNmCtaCo> escritura)
                {
                    var cliente = servidor.Cliente("eva");
                    // Reads KNmCtaCo's private field com by reflection so that this one client's
                    // operation timeout can be cut to 300 ms. Renaming that field breaks this
                    // test.
                    var canal = (IContextChannel)typeof(KNmCtaCo).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente);
                    canal.OperationTimeout = TimeSpan.FromMilliseconds(300);
                    // Counts ana's EjecutarSQL lines before starting, so the wait below waits for
                    // the long query's own line.
                    var consultas = servidor.Registro.Count(l => l.StartsWith("EjecutarSQL usuario=ana "));
                    // A recursive query that counts to five million, meant to hold the shared
                    // database on the server for longer than the 300 ms timeout.
                    var larga = Task.Run(() => ocupado.EjecutarSQL(new object[] { "with recursive c(x) as (select 1 union all select x + 1 from c where x < 5000000) select count(*) from c" }, out _, out _));
                    SpinWait.SpinUntil(() => servidor.Registro.Count(l => l.StartsWith("EjecutarSQL usuario=ana ")) > consultas);
                    // The server logs the query just before it takes the database; this gives it time to.
                    Thread.Sleep(200);
                    var e = Assert.Throws<COMException>(() => escritura(cliente));
                    // Removing double spaces drops the two spaces between the exception type and
                    // the text, the same gap as in the message ConexionTests expects.
                    Assert.Equal("System.TimeoutException" + Inactividad, e.Message.Replace("  ", ""));
                    // Waits for the long query to finish before the next write or the final read.
                    larga.Wait();
                }
                object dueno = null;
                // One write goes through AS_ApplyUpdates and the other through EjecutarSQL, so
                // both paths are checked.
                Escribir(cliente => cliente.AS_ApplyUpdates("t_espera", new object[] { new object[] { 1 } }, 0, out _, ref dueno));
                Escribir(cliente => cliente.EjecutarSQL(new object[] { "insert into t_espera values (2)" }, out _, out _));
                ocupado.EjecutarSQL(new object[] { "select id from t_espera order by id" }, out object filas, out _);
                // Exactly rows 1 and 2 must be there: a timed-out write that was sent again would
                // show up as an extra row. SQLite integers come back as long.
                Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, filas);
            }
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            using (var servidor = new Servidor())
            {
                var cliente = servidor.Cliente("ana");
                cliente.Dispose();
                var e = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
                // After Dispose, any call is expected to fail with a message naming
                // ObjectDisposedException.
                Assert.StartsWith("System.ObjectDisposedException", e.Message);
            }
        }
    }
}
