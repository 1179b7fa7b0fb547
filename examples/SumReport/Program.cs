// The host's part: connect to a report database, generate one report, export it as XML.
using System;
using System.IO;
using CydaTix;

/// <summary>
/// Usage errors exit with 2, and a failed connection or a SumReport result other than 1 exits with
/// 1. The export still runs after a failed report, and the XML is printed only when ExportXMLFile
/// returns 1.
/// </summary>
class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 4)
		{
			Console.Error.WriteLine("usage: SumReport <database file> <PaperId> <RptId> <xml file>");
			return 2;
		}
		CSumJet jet = new CSumJet();
		// ConnectToDb returns 0 on failure and leaves the reason in gErrorCode. The first argument
		// becomes the Data Source of a Jet OLE DB connection string.
		if (jet.ConnectToDb("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + args[0]) == 0)
		{
			Console.Error.WriteLine("ConnectToDb failed, gErrorCode " + jet.gErrorCode);
			return 1;
		}
		int result = jet.SumReport(args[1], args[2]);
		Console.WriteLine("SumReport " + result + ", gErrorCode " + jet.gErrorCode);
		if (jet.ExportXMLFile(args[1], args[2], args[3]) == 1)
		{
			Console.WriteLine(args[3] + ":");
			Console.WriteLine(File.ReadAllText(args[3]));
		}
		jet.DisConnect();
		return result == 1 ? 0 : 1;
	}
}
