// The COM client's part: dotnet run --project example -- HOST PORT USER
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmCtaCoBD;

// Flattens a value for printing: an object array, such as a result row or the list of rows, has
// its items joined with commas, nested arrays included. Any other value goes through
// Convert.ToString, so null prints as an empty string.
string Texto(object valor) => valor is object[] arreglo ? string.Join(", ", arreglo.Select(Texto)) : Convert.ToString(valor);

var cliente = new KNmCtaCo();
try
{
    cliente.Set_Appserver(args[0], args[1]);
    // A return of 1 means the login was refused, and error holds the reason. The calls after this
    // one need a session that has logged in.
    if (cliente.ProgramLogin(new object[] { args[2] }, out object datos, out string error) == 1)
    {
        Console.WriteLine("Ingreso rechazado: " + error);
        return 1;
    }
    Console.WriteLine("Ingreso: " + Texto(datos));

    var resultado = cliente.EjecutarSQL(new object[] { "create table ejemplo (id integer, nombre text)" }, out _, out error);
    Console.WriteLine($"create table ejemplo: {resultado} {error}");
    // The values after the SQL text fill $1 to $4 in order, which gives two rows: (1, Ana) and (2,
    // Luis).
    resultado = cliente.EjecutarSQL(new object[] { "insert into ejemplo values ($1, $2), ($3, $4)", 1, "Ana", 2, "Luis" }, out _, out error);
    Console.WriteLine($"insert into ejemplo: {resultado} {error}");

    Console.WriteLine("Proveedores: " + Texto(cliente.AS_GetProviderNames()));

    // An empty CommandText asks for the whole table, and -1 as the count sets no row limit.
    object parametros = DBNull.Value, dueno = null;
    // The result is an array of rows, and each row is itself an object array.
    var filas = (object[])cliente.AS_GetRecords("ejemplo", -1, out int cuenta, 0, "", ref parametros, ref dueno);
    Console.WriteLine($"Registros de ejemplo ({cuenta}):");
    foreach (var fila in filas)
        Console.WriteLine("  " + Texto(fila));

    Console.WriteLine("Fecha del servidor: " + cliente.BuscarFechaServidor());
    return 0;
}
catch (COMException e)
{
    // Server faults arrive here as a COMException that carries the server's text.
    Console.WriteLine(e.Message);
    return 1;
}
finally
{
    // This runs on every exit, including the early return after a refused login, so the client is
    // always disposed.
    cliente.Dispose();
}
