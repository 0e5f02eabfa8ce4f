// Does the desktop client's part: logs in through KWfRcans, then makes a few of its calls.
// Run it as: dotnet run --project example -- <host> <port> <user>
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KWfRcansBD;
using Midas;

// Renders nested object arrays as bracketed lists so out data prints readably; a null value prints
// as "null".
static string Show(object value) =>
    value is object[] items ? "[" + string.Join(", ", items.Select(Show)) + "]" : value?.ToString() ?? "null";

var client = new KWfRcans();
try
{
    // Host and port come from the first two arguments; args[2] is the user sent to ProgramLogin.
    client.Set_Appserver(args[0], args[1]);
    int code = client.ProgramLogin(new object[] { args[2] }, out object dataOut, out string error);
    Console.WriteLine($"ProgramLogin: {code} {Show(dataOut)} '{error}'");
    if (code != 0)
        return 1;

    // The same client object serves the provider calls through IAppServer and the remaining calls
    // through IKWfRcans.
    IAppServer provider = client;
    object owner = null;
    // Each update stores one record under provider "Clientes"; the Count of -1 below asks for all
    // of them.
    provider.AS_ApplyUpdates("Clientes", new object[] { 1, "Ana" }, 0, out int errors, ref owner);
    provider.AS_ApplyUpdates("Clientes", new object[] { 2, "Luis" }, 0, out errors, ref owner);
    Console.WriteLine($"AS_ApplyUpdates: {errors} errors");
    Console.WriteLine($"AS_GetProviderNames: {Show(provider.AS_GetProviderNames())}");
    // DBNull.Value is passed where no parameters are given.
    object parms = DBNull.Value;
    object records = provider.AS_GetRecords("Clientes", -1, out int count, 0, null, ref parms, ref owner);
    Console.WriteLine($"AS_GetRecords: {count} {Show(records)}");

    IKWfRcans calls = client;
    Console.WriteLine($"BuscarFechaServidor: {calls.BuscarFechaServidor()}");
    code = calls.Generic(new object[] { "eco", 7 }, out dataOut);
    Console.WriteLine($"Generic: {code} {Show(dataOut)}");
    code = calls.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
    Console.WriteLine($"EjecutarSQL: {code} {Show(dataOut)} '{error}'");
    return 0;
}
catch (COMException e)
{
    // Failed calls and server faults reach this program as COMException, and it exits with code 1.
    Console.WriteLine("COMException: " + e.Message);
    return 1;
}
finally
{
    client.Dispose();
}
