// Does the desktop application's part: creates KNmPadis, connects, logs in and runs one query.
// dotnet run --project example -- HOST PORT USER SQL
using System;
using KNmPadisBD;

KNmPadis padis = new KNmPadis();
padis.Set_Appserver(args[0], args[1]);

int resultado = padis.ProgramLogin(new object[] { args[2] }, out object dataOut, out string error);
Console.WriteLine("ProgramLogin: " + resultado + " " + string.Join(",", (object[])dataOut) + " " + error);
Console.WriteLine("BuscarFechaServidor: " + padis.BuscarFechaServidor());

resultado = padis.EjecutarSQL(new object[] { args[3] }, out dataOut, out error);
Console.WriteLine("EjecutarSQL: " + resultado);
foreach (object[] fila in (object[])dataOut)
    Console.WriteLine("  " + string.Join(" | ", fila));
Console.WriteLine(error);
padis.Dispose();
