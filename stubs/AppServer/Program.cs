// Starts the stand-in for the application server: dotnet run --project stubs/AppServer -- PORT [IDLE_SECONDS]
using System;
using System.Threading;
using AppServer;

var servidor = new ServidorAplicacion(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 0, Console.WriteLine);
Console.WriteLine($"Servidor de aplicación listo en el puerto {servidor.Puerto}");
Thread.Sleep(Timeout.Infinite);
