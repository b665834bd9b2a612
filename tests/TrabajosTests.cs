/*
 * Exercises each KNmCtaCo operation against one shared test server. IClassFixture makes xUnit
 * build one Servidor for the whole class. xUnit also builds a new class instance for each test, so
 * each test gets a new client logged in as ana. All tests share the server's one in-memory
 * database, so each creates its own uniquely named table through Tabla. Several assertions fix how
 * values cross COM. DBNull.Value sent out arrives as an array holding one empty string, a null
 * result comes back as DBNull.Value, and SQLite integers come back as long.
 */
namespace KNmCtaCoBD.Tests
{
    using System;
    using System.Linq;
    using Xunit;

    /// <summary>Each job of the library through KNmCtaCo against the stand-in server.</summary>
    public class TrabajosTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        /// <summary>
        /// This client is created anew for each test, with its own session on the shared server.
        /// </summary>
        readonly KNmCtaCo cliente;

        public TrabajosTests(Servidor servidor)
        {
            this.servidor = servidor;
            cliente = servidor.Cliente("ana");
        }

        /// <summary>
        /// Creates a table with columns id and nombre and the rows (1, uno) and (2, dos), and
        /// asserts 0 for both statements. Each test needs its own name because tables outlive the
        /// test that made them.
        /// </summary>
        void Tabla(string nombre)
        {
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { $"create table {nombre} (id integer, nombre text)" }, out _, out _));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { $"insert into {nombre} values ($1, $2), ($3, $4)", 1, "uno", 2, "dos" }, out _, out _));
        }

        [Fact]
        public void ProgramLoginDevuelveLosDatosDelUsuario()
        {
            var nuevo = new KNmCtaCo();
            nuevo.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, nuevo.ProgramLogin(new object[] { "luis", "clave" }, out object datos, out string error));
            var salida = (object[])datos;
            Assert.Equal("luis", salida[0]);
            Assert.IsType<DateTime>(salida[1]);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetRecordsLeeLasFilasDelProveedor()
        {
            Tabla("t_registros");
            object parametros = DBNull.Value, dueno = null;
            // A null CommandText reads the whole table, and -1 sets no row limit. cuenta receives
            // the number of rows returned, 2 here.
            var filas = (object[])cliente.AS_GetRecords("t_registros", -1, out int cuenta, 0, null, ref parametros, ref dueno);
            Assert.Equal(2, cuenta);
            Assert.Equal(new object[] { 2L, "dos" }, filas[1]);
            // The ref Params went in as DBNull.Value and is expected back as an empty string.
            Assert.Equal("", parametros);

            // A single value, not an array, is given as the query's parameter. The expected row
            // shows it bound to $1.
            parametros = 2;
            filas = (object[])cliente.AS_GetRecords("t_registros", -1, out cuenta, 0, "select nombre from t_registros where id = $1", ref parametros, ref dueno);
            Assert.Equal(new object[] { new object[] { "dos" } }, filas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdatesSinErroresDevuelveDBNull()
        {
            Tabla("t_cambios");
            object dueno = null;
            var delta = new object[] { new object[] { 3, "tres" }, new object[] { 4, "cuatro" } };
            // The server gives null when every row inserts without error. The test expects
            // DBNull.Value at the client, with an error count of 0.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("t_cambios", delta, 0, out int errores, ref dueno));
            Assert.Equal(0, errores);
            cliente.EjecutarSQL(new object[] { "select count(*) from t_cambios" }, out object cuenta, out _);
            // count(*) is the first cell of the first row: the two rows from Tabla plus the two in
            // delta make 4.
            Assert.Equal(4L, ((object[])((object[])cuenta)[0])[0]);
        }

        [Fact]
        public void AS_GetProviderNamesListaLasTablas()
        {
            Tabla("t_nombres_a");
            Tabla("t_nombres_b");
            // The names come as one comma-joined string listing every table in the shared
            // database, so the test checks only for its own two.
            var nombres = ((string)cliente.AS_GetProviderNames()).Split(',');
            Assert.Contains("t_nombres_a", nombres);
            Assert.Contains("t_nombres_b", nombres);
        }

        [Fact]
        public void AS_GetParamsDevuelveLasColumnas()
        {
            Tabla("t_parametros");
            object dueno = null;
            // The columns of the provider's table, in table order.
            Assert.Equal(new object[] { "id", "nombre" }, cliente.AS_GetParams("t_parametros", ref dueno));
        }

        [Fact]
        public void AS_RowRequestDevuelveLaFila()
        {
            Tabla("t_fila");
            object dueno = null;
            // Row 2 is found by the table's first column, id, and returned as a single row array.
            Assert.Equal(new object[] { 2L, "dos" }, cliente.AS_RowRequest("t_fila", 2, 0, ref dueno));
        }

        [Fact]
        public void AS_DataRequestConvierteDBNullYExigeArreglo()
        {
            Tabla("t_datos");
            // DBNull.Value arrives as an array with one empty string and an array comes back as
            // sent. A plain string makes the client throw InvalidCastException.
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("t_datos", DBNull.Value));
            Assert.Equal(new object[] { 1, "x" }, cliente.AS_DataRequest("t_datos", new object[] { 1, "x" }));
            Assert.Throws<InvalidCastException>(() => cliente.AS_DataRequest("t_datos", "x"));
        }

        [Fact]
        public void AS_ExecuteDevuelveLasFilasAfectadas()
        {
            Tabla("t_ejecutar");
            object parametros = "otro", dueno = null;
            cliente.AS_Execute("t_ejecutar", "update t_ejecutar set nombre = $1", ref parametros, ref dueno);
            // The number of affected rows comes back in parametros: both rows of Tabla are
            // updated, so 2.
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void GenericDevuelveLosDatos()
        {
            Assert.Equal(3, cliente.Generic(new object[] { 1, "a", 2.5 }, out object salida));
            Assert.Equal(new object[] { 1, "a", 2.5 }, salida);
            // DBNull.Value goes as one element, so the count is 1 and the echo holds an empty
            // string.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFechaActual()
        {
            // Allows a minute either side of the test's own clock.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasQuedaEnLaSesion()
        {
            cliente.ActualizarSalidas("P12");
            cliente.BuscarFechaServidor();
            // The server logs each call with the session's user, company and program, so P12
            // appears on the next call's line. The company is empty because this test's session
            // never set one.
            Assert.Contains("BuscarFechaServidor usuario=ana empresa= programa=P12: ", servidor.Registro);
        }

        [Fact]
        public void AsignaEmpresaQuedaEnLaSesion()
        {
            // Only the first element becomes the company; the 7 is not used.
            cliente.AsignaEmpresa(new object[] { "E15", 7 });
            cliente.BuscarFechaServidor();
            Assert.Contains("BuscarFechaServidor usuario=ana empresa=E15 programa=: ", servidor.Registro);
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveUnaRutaPorPrograma()
        {
            cliente.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "-x", "T", "U", out object rutas);
            // Each path is type/user/program, then a space and the parameters: "T/U/A -x" for
            // program A.
            Assert.Equal(new object[] { "T/U/A -x", "T/U/B -x" }, rutas);
        }

        [Fact]
        public void GenerarRMTCuentaLosElementos()
        {
            // The result is the number of elements passed: 2 here.
            Assert.Equal(2, cliente.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void EjecutarSQLDevuelveFilasOError()
        {
            Tabla("t_sql");
            // A valid query gives 0 and its rows. A failing one gives 1, and the SQLite message,
            // which names the missing table.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select nombre from t_sql where id > $1 order by id", 0 }, out object filas, out _));
            Assert.Equal(new object[] { new object[] { "uno" }, new object[] { "dos" } }, filas);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select * from no_existe" }, out _, out string error));
            Assert.Contains("no_existe", error);
        }
    }
}
