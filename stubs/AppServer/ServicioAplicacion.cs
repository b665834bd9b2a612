// Stand-in for the application server's service: one instance a session, every session sharing one
// in-memory SQLite database, in which a provider is a table. Values go to SQL as parameters $1, $2, ...
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using KNmCtaCoBD.ServiceReference;
    using Microsoft.Data.Sqlite;

    public class ServicioAplicacion : IKNmCtaCoWCF
    {
        readonly SqliteConnection baseDatos;

        public ServicioAplicacion(SqliteConnection baseDatos)
        {
            this.baseDatos = baseDatos;
        }

        public string Usuario { get; private set; }

        public string Empresa { get; private set; }

        public string Programa { get; private set; }

        SqliteCommand Comando(string sql, object parametros)
        {
            var comando = baseDatos.CreateCommand();
            comando.CommandText = sql;
            var valores = parametros as object[] ?? new[] { parametros };
            for (int i = 0; i < valores.Length; i++)
                comando.Parameters.AddWithValue("$" + (i + 1), valores[i] ?? DBNull.Value);
            return comando;
        }

        object[] Consultar(string sql, object parametros, int maximo = -1)
        {
            lock (baseDatos)
            {
                using (var comando = Comando(sql, parametros))
                using (var lector = comando.ExecuteReader())
                {
                    var filas = new List<object>();
                    while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                    {
                        var fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    return filas.ToArray();
                }
            }
        }

        int Ejecutar(string sql, object parametros)
        {
            lock (baseDatos)
            {
                using (var comando = Comando(sql, parametros))
                    return comando.ExecuteNonQuery();
            }
        }

        string Tabla(string ProviderName)
        {
            if (Consultar("select name from sqlite_master where type = 'table' and name = $1", ProviderName).Length == 0)
                throw new InvalidOperationException($"El proveedor {ProviderName} no existe");
            return "\"" + ProviderName + "\"";
        }

        object[] Columnas(string tabla)
        {
            lock (baseDatos)
            {
                using (var comando = Comando("select * from " + tabla + " limit 0", new object[0]))
                using (var lector = comando.ExecuteReader())
                    return Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var tabla = Tabla(ProviderName);
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    var marcas = Enumerable.Range(1, fila.Length).Select(i => "$" + i);
                    Ejecutar("insert into " + tabla + " values (" + string.Join(", ", marcas) + ")", fila);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var tabla = Tabla(ProviderName);
            var filas = string.IsNullOrEmpty(CommandText)
                ? Consultar("select * from " + tabla, new object[0], Count)
                : Consultar(CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Tabla(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Consultar("select name from sqlite_master where type = 'table' order by name", new object[0]).Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(Tabla(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var tabla = Tabla(ProviderName);
            var primera = "\"" + Columnas(tabla)[0] + "\"";
            return Consultar("select * from " + tabla + " where " + primera + " = $1", Row, 1).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Tabla(ProviderName);
            Params = Ejecutar(CommandText, Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var usuario = pDataIN?.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            if (string.IsNullOrEmpty(usuario))
            {
                pDataOUT = new object[0];
                pStError = "Usuario no informado";
                return 1;
            }
            Usuario = usuario;
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Programa = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            var sufijo = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(codigo => (object)$"{pStTipUsua}/{pStCodUsua}/{codigo}{sufijo}").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Consultar(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
    }
}
