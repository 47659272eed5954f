// Stand-in for SQL Server, which can't be had on these machines: listens on 127.0.0.1 and speaks
// as much of SQL Server's wire protocol (TDS 7.4) as System.Data.SqlClient uses for this library,
// and hands every statement on to PostgreSQL through Npgsql.
// Usage: TdsStandIn PORT "NPGSQL CONNECTION STRING"
using System.Net;
using System.Net.Sockets;

if (args.Length != 2)
{
	Console.Error.WriteLine("Usage: TdsStandIn PORT \"NPGSQL CONNECTION STRING\"");
	return 1;
}

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{args[0]}");
while (true)
{
	TcpClient client = await listener.AcceptTcpClientAsync();
	_ = Task.Run(() => new TdsSession(client, args[1]).Run());
}
