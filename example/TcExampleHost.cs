/*
 * Builds everything the reactor reads from a JSON scenario. The constructor fills a new PDM with
 * the part's nodes and registers a cell library and a tool library with the service locator. It
 * also registers a document manager, with a document open for the manufacturing part, and a
 * command manager in the component registry. Run then creates the reactor with the two output
 * URIs, sets it up with the part URI as its activation URI, and executes it either directly or
 * under a task. The registries, log and status list are static, so each new host replaces the
 * earlier registrations by type and clears the earlier lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Valdano.DradaRio.AppFW.BaseFramework;
using Valdano.DradaRio.AppFW.BaseFramework.Command;
using Valdano.DradaRio.AppFW.BaseFramework.Units;
using Valdano.DradaRio.AppFW.DocumentManagement;
using Valdano.DradaRio.ApplicationReactors;
using Valdano.DradaRio.Common.Infrastructure.Logging;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.BendLibrary;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.CellLibrary;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.ToolLibrary;
using Valdano.DradaRio.CoreComponents.Interface.PDMManager;
using Valdano.DradaRio.CoreComponents.TaskFramework;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ResourceInfoProviders;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
using Valdano.DradaRio.SystemFW;
using Valdano.DradaRio.TechnologyUtility;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ResourceInfoProviders;

namespace Valdano.DradaRio.CellConfigurationReactor.Example
{
    /// <summary>What the host hands the reactor for one part.</summary>
    public sealed record TcScenario(bool PartValid, List<TcScenarioBend> Bends, string ToolList, string MachineName,
        bool AcbActive, bool CellInPdm, List<TcScenarioCell> Cells, Dictionary<string, List<TcScenarioTool>> ToolLists,
        bool RunAsTask)
    {
        public static TcScenario FromJson(string json)
        {
            // The web defaults read camelCase property names case-insensitively, so "partValid"
            // fills PartValid. The enum converter also lets enums be written by name, for example
            // "eCFold".
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            options.Converters.Add(new JsonStringEnumConverter());
            return JsonSerializer.Deserialize<TcScenario>(json, options);
        }
    }

    /// <summary>
    /// LengthMm is in millimetres; the host wraps it in a TcLength for the bend feature.
    /// </summary>
    public sealed record TcScenarioBend(TeBendingMethod Method, double LengthMm);

    /// <summary>
    /// MaxBendingLengthMm becomes the cell entry's maximum bending length, which LoadCell passes on
    /// to the loaded bend machine's parameters.
    /// </summary>
    public sealed record TcScenarioCell(string Name, string FullName, TeBendAcbType Acb, TeFlatteningSide FlatteningSide,
        double MaxBendingLengthMm);

    /// <summary>Kind "upper", "lower" or "bar"; each kind reads its own fields.</summary>
    public sealed record TcScenarioTool(string Kind, bool FlatteningFlag = false,
        TeBendDescription BendDescription = TeBendDescription.eBending, double FoldingInsertionXMm = 0,
        TeBendFlattening Side = TeBendFlattening.eLeft);

    /// <summary>
    /// Does the host's part for the reactor through the stand-in: fills the PDM, the libraries and the
    /// application services from a scenario, then runs the reactor. A new host starts with an empty log.
    /// </summary>
    public sealed class TcExampleHost
    {
        /// <summary>
        /// The reactor's two output URIs, passed to TcReactorInfo in this order; Program reads back
        /// whatever node sits under each one after the run.
        /// </summary>
        public static readonly Uri CellUri = new Uri("pdm://reactor/cell");
        public static readonly Uri MachineParametersUri = new Uri("pdm://reactor/machine-parameters");
        /// <summary>
        /// The part's URI is the only activation URI handed to SetUpReactorData.
        /// </summary>
        private static readonly Uri mPartUri = new Uri("pdm://part");
        private static readonly Uri mMfgPartUri = new Uri("pdm://part/mfg");

        private readonly TcScenario mScenario;

        public TcExampleHost(TcScenario scenario)
        {
            mScenario = scenario;
            // The log and the status list are static and shared by every host, so clearing them
            // here makes Program print only this run's lines.
            TcLogger.Log.Clear();
            TcMessageUtility.StatusReports.Clear();

            var cadPart = new TcCADPart();
            // Bends keep scenario order, so the first scenario bend is the first bend feature of
            // the CAD part.
            cadPart.Bends.AddRange(scenario.Bends.Select(bend =>
                new TcBendFeature { BendMethod = bend.Method, Length = new TcLength(bend.LengthMm) }));
            PDM.AddNode(mPartUri, new TcPart { IsValid = scenario.PartValid });
            PDM.AddNode(new Uri("pdm://part/cad"), cadPart);
            PDM.AddNode(mMfgPartUri, new TcMfgPart { DefaultToolList = scenario.ToolList });
            PDM.AddNode(new Uri("pdm://part/mfg/alternative"),
                new TcMfgAlternative { MachineName = scenario.MachineName, IsAcbActive = scenario.AcbActive });
            // With CellInPdm the output URI already holds a cell named "Committed earlier" with no
            // bend machine, as if a former run had committed one. A commit to the same URI
            // replaces it, because CommitData stores by URI.
            if (scenario.CellInPdm)
            {
                PDM.AddNode(CellUri, new TcMachineCell("Committed earlier", null, null, string.Empty, 0L, string.Empty, string.Empty));
            }

            // Scenario order is kept, so a cell's position in the scenario list becomes its
            // library index when LoadCell finds it. Every entry answers IsLicensed with false.
            TcRIPServiceLocator.RegisterRIPService<TiCellConfigurationProvider>(new TcCellLibrary(scenario.Cells.Select(cell =>
                new TcBendCellInfo(cell.Name, cell.FullName, cell.Acb, cell.FlatteningSide, new TcLength(cell.MaxBendingLengthMm)))));
            // Tools are converted here, so a tool of unknown kind throws in the constructor,
            // before Run.
            TcRIPServiceLocator.RegisterRIPService<TiBendTechnologyProvider>(new TcBendToolLibrary(
                scenario.ToolLists.ToDictionary(list => list.Key, list => list.Value.Select(ToBendTool).ToList())));

            var documentManager = new TcDocumentManager();
            // The document is opened under the manufacturing part's URI; GetDocument finds it only
            // by that URI and gives null for any other.
            documentManager.OpenDocument(mMfgPartUri, new TcDocument(new TcModelerPart()));
            // Components are keyed by the interface type, so a later registration of the same type
            // replaces this one.
            TcComponentRegistry.Instance.RegisterComponent<TiCommandManager>(new TcCommandManager());
            TcComponentRegistry.Instance.RegisterComponent<TiDocumentManager>(documentManager);
        }

        /// <summary>
        /// The property initializer runs before the constructor body, so the PDM already exists
        /// when the constructor adds nodes to it.
        /// </summary>
        public TcPDMManager PDM { get; } = new TcPDMManager();

        public void Run()
        {
            var reactor = new TcCellConfigurationReactorCore(new TcReactorInfo(CellUri, MachineParametersUri), PDM);
            // SetUpReactorData stores the PDM and the activation URIs on the reactor, so it must
            // run before ExecuteReactor.
            reactor.SetUpReactorData(PDM, new[] { mPartUri });
            if (mScenario.RunAsTask)
            {
                // The task overload gets a task with a fresh token; the base class keeps that
                // token as TaskToken before running the reactor.
                reactor.ExecuteReactor(new TcTask(new TcTaskToken()));
            }
            else
            {
                reactor.ExecuteReactor();
            }
        }

        private static TiBendTool ToBendTool(TcScenarioTool tool)
        {
            // Kinds are matched case-sensitively, so "Upper" throws. Each kind uses only its own
            // scenario fields, and the rest keep their record defaults.
            switch (tool.Kind)
            {
                case "upper":
                    return new TcBendToolUpper(tool.FlatteningFlag);
                case "lower":
                    return new TcBendToolLower(new TcEnumValue<TeBendDescription>(tool.BendDescription),
                        new TcLength(tool.FoldingInsertionXMm));
                case "bar":
                    return new TcBendToolFlatteningBar(new TcEnumValue<TeBendFlattening>(tool.Side));
                default:
                    throw new ArgumentException($"Unknown tool kind '{tool.Kind}'");
            }
        }
    }
}
