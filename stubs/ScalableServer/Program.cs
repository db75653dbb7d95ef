// Starts the Scalable Server stand-in (see StandInServer.cs):
//   dotnet run --project stubs/ScalableServer -- <port> [--tls]
using System;
using System.Linq;
using System.Threading;
using ScalableServerStandIn;

int port = args.Length > 0 ? int.Parse(args[0]) : 7777;
using (StandInServer server = new StandInServer(port, args.Contains("--tls")))
{
	Console.WriteLine("Scalable Server stand-in listening on 127.0.0.1:" + server.Port);
	if (server.PublicKey != null)
		Console.WriteLine("Public key: " + server.PublicKey);
	Thread.Sleep(Timeout.Infinite);
}
