// Does a COM client's part: creates AppServerComClient and calls it with COM-style values.
// Usage: dotnet run --project example -- HOST PORT USER
using System;
using AppServerBridge;

// Shows nested object arrays as bracketed lists, so {"a", {1, 2}} prints as [a, [1, 2]], and null
// prints as null.
static string Show(object value) => value is object[] array ? "[" + string.Join(", ", Array.ConvertAll(array, Show)) + "]" : value?.ToString() ?? "null";

var client = new AppServerComClient();
client.Set_Appserver(args[0], args[1]);

int status = client.ProgramLogin(new object[] { args[2] }, out object login, out string error);
Console.WriteLine($"ProgramLogin: {status} {Show(login)} {error}");
// Only status 2, an accepted login, goes on to the calls below.
if (status != 2) return;

client.AsignaEmpresa(new object[] { "01" });
object owner = null;
object applied = client.AS_ApplyUpdates("Clientes", new object[] { "Ana", "Luis" }, 0, out int errors, ref owner);
// DBNull is named outright because its ToString() gives an empty string.
Console.WriteLine($"AS_ApplyUpdates: {(applied is DBNull ? "DBNull" : Show(applied))}, {errors} errors");
object parameters = DBNull.Value;
// owner comes back by ref from AS_ApplyUpdates and is passed on here, while parameters starts as
// DBNull and may come back changed.
object records = client.AS_GetRecords("Clientes", -1, out int count, 0, null, ref parameters, ref owner);
Console.WriteLine($"AS_GetRecords: {count} {Show(records)}");
Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
int rows = client.EjecutarSQL(new object[] { "SELECT 1", 2 }, out object result, out error);
Console.WriteLine($"EjecutarSQL: {rows} {Show(result)} {error}");

client.Dispose();
