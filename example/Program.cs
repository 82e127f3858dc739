/*
 * Runs one scenario file through the cell configuration reactor, then prints what it left behind.
 * That is the log, the status reports, the node under each output URI with its problem names, and
 * the count of running tasks.
 */
using System;
using System.IO;
using System.Linq;
using Valdano.DradaRio.CellConfigurationReactor.Example;
using Valdano.DradaRio.Common.Infrastructure.Logging;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.WorkflowController;

// Anything other than exactly one argument prints the usage line and exits with code 2; a finished
// run exits with 0.
if (args.Length != 1)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- <scenario.json>");
    return 2;
}

var host = new TcExampleHost(TcScenario.FromJson(File.ReadAllText(args[0])));
host.Run();

Console.WriteLine("Log:");
TcLogger.Log.ForEach(line => Console.WriteLine("  " + line));
Console.WriteLine("Status:");
TcMessageUtility.StatusReports.ForEach(line => Console.WriteLine("  " + line));
foreach (var uri in new[] { TcExampleHost.CellUri, TcExampleHost.MachineParametersUri })
{
    var node = host.PDM.GetNode(uri);
    // A machine cell shows its name, any other node its type name (for instance
    // TcMachineParameters), and a URI with no node shows "nothing".
    var name = node is TcMachineCell cell ? $"machine cell '{cell.Name}'" : node?.GetType().Name ?? "nothing";
    var problems = node == null ? string.Empty : string.Join(", ", node.Problems.Select(p => p.Identification.Name));
    Console.WriteLine($"{uri}: {name}" + (problems.Length > 0 ? $", problems: {problems}" : string.Empty));
}
Console.WriteLine($"Busy tasks: {TcBusyIndicatorHandler.Instance.RunningTasks}");
return 0;
