/*
 * Tests drive the cell configuration reactor through the example host, one scenario per run, and
 * judge the outcome by three shared outputs. These are the problems on the cell node in the PDM,
 * the static logger and status-report lists, and the busy indicator's task count. Machine and
 * Scenario build a part that passes every machine check except the licence, and each test changes
 * one scenario field with a with-expression. Since the log and registries are static, every
 * assertion reads only what the latest Run left behind.
 */
using System.Collections.Generic;
using System.Linq;
using Valdano.DradaRio.CellConfigurationReactor.Example;
using Valdano.DradaRio.Common.Infrastructure.Logging;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.BendLibrary;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.CellLibrary;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.ToolLibrary;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.WorkflowController;
using Xunit;

// The stand-in's log, libraries and registries are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valdano.DradaRio.CellConfigurationReactor.Tests
{
    /// <summary>
    /// The reactor as the example host runs it. Every machine fails the licence check, which no
    /// test may pass, so a run ends with the problems committed on the placeholder cell.
    /// </summary>
    public class TcCellConfigurationReactorTests
    {
        private const string NotLicensed = "CellConfiguration_SelectedMachineIsNotLicensed";
        private const string NoAcb = "CellConfiguration_SelectedMachineDoesNotSupportAcb";
        private const string NoIAxis = "CellConfiguration_SelectedMachineDoesNotSupportIAxisDisplacement";
        private const string Flattening = "CellConfiguration_SelectedMachineCannotUseAssignedFlatteningBars";
        private const string PressBeam = "CellConfiguration_SelectedMachineHasInsufficientPressBeamLength";

        /// <summary>
        /// Used where no tool check is under test: the upper tool carries the flattening flag and
        /// no bar is present, so the flattening and I-axis checks raise no problem.
        /// </summary>
        private static readonly TcScenarioTool[] mSuitableTools = { new("upper", FlatteningFlag: true), new("lower") };

        /// <summary>
        /// The defaults (left flattening, ACB supported, 3000 mm press beam) pass every machine
        /// check, so only the licence problem remains unless a test overrides one of them.
        /// </summary>
        private static TcScenarioCell Machine(TeFlatteningSide side = TeFlatteningSide.eLeft,
            TeBendAcbType acb = TeBendAcbType.eAcb, double maxBendingLengthMm = 3000)
        {
            return new TcScenarioCell("M", "Cells/M", acb, side, maxBendingLengthMm);
        }

        /// <summary>A valid part bent on the named machine, the library's second entry.</summary>
        private static TcScenario Scenario(TcScenarioCell machine, TeBendingMethod bendMethod, params TcScenarioTool[] tools)
        {
            // The library holds an entry named First ahead of the given machine, so a test that
            // clears the machine name can show which entry is picked. Each scenario has one 500 mm
            // bend, well inside the default 3000 mm beam.
            return new TcScenario(true, new List<TcScenarioBend> { new(bendMethod, 500) }, "TL", machine.FullName, false,
                false, new List<TcScenarioCell> { new("First", "Cells/First", TeBendAcbType.eAcb, TeFlatteningSide.eLeft, 3000), machine },
                new Dictionary<string, List<TcScenarioTool>> { ["TL"] = tools.ToList() }, false);
        }

        private static TcExampleHost Run(TcScenario scenario)
        {
            var host = new TcExampleHost(scenario);
            host.Run();
            return host;
        }

        /// <summary>
        /// Returns an empty list when no cell node was committed, so tests that expect no cell can
        /// still check for problem names.
        /// </summary>
        private static List<string> CellProblems(TcExampleHost host)
        {
            var cell = host.PDM.GetNode(TcExampleHost.CellUri);
            return cell == null ? new List<string>() : cell.Problems.Select(p => p.Identification.Name).ToList();
        }

        private static List<string> LoggedMessages()
        {
            // Lines starting with "progress" are dropped, so the expected lists hold only the
            // error entries.
            return TcLogger.Log.Where(line => !line.StartsWith("progress")).ToList();
        }

        [Fact]
        public void NamedMachineIsCheckedAndStopsAtTheLicence()
        {
            var host = Run(Scenario(Machine(), TeBendingMethod.eNormal, mSuitableTools));

            var cell = Assert.IsType<TcMachineCell>(host.PDM.GetNode(TcExampleHost.CellUri));
            // The committed cell has an empty name, not "M": it is the placeholder cell, and the
            // machine appears only in the logged arguments.
            Assert.Equal(string.Empty, cell.Name);
            Assert.Equal(new[] { NotLicensed }, CellProblems(host));
            Assert.Equal(new[] { "23383027 eError [M]" }, LoggedMessages());
            Assert.Equal(new[] { "23383027 eError [M]" }, TcMessageUtility.StatusReports);
            // A failed check leaves no machine-parameters node, and the busy count falls back to
            // zero even though the run stops early.
            Assert.Null(host.PDM.GetNode(TcExampleHost.MachineParametersUri));
            Assert.Equal(0, TcBusyIndicatorHandler.Instance.RunningTasks);
        }

        [Fact]
        public void WithoutAMachineNameTheFirstLibraryEntryIsChecked()
        {
            // An empty machine name falls back to the library's first entry, so the licence error
            // names First instead of M.
            Run(Scenario(Machine(), TeBendingMethod.eNormal, mSuitableTools) with { MachineName = "" });

            Assert.Equal(new[] { "23383027 eError [First]" }, LoggedMessages());
        }

        [Theory]
        [InlineData("Cells/Unknown", false, "23383033 eError [Cells/Unknown]")]
        [InlineData("", true, "23383037 eError []")]
        public void AMachineThatIsNotFoundIsReportedAndNothingIsCommitted(string machineName, bool emptyLibrary, string message)
        {
            var scenario = Scenario(Machine(), TeBendingMethod.eNormal, mSuitableTools) with { MachineName = machineName };
            // The two cases give different log entries. An unknown name is echoed in the
            // arguments, while an empty name with an empty library has nothing to name.
            var host = Run(emptyLibrary ? scenario with { Cells = new List<TcScenarioCell>() } : scenario);

            Assert.Equal(new[] { message }, LoggedMessages());
            Assert.Equal(new[] { message }, TcMessageUtility.StatusReports);
            // Neither the cell nor the machine parameters are committed, unlike a run that stops
            // at the licence.
            Assert.Null(host.PDM.GetNode(TcExampleHost.CellUri));
            Assert.Null(host.PDM.GetNode(TcExampleHost.MachineParametersUri));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void AnInvalidPartOrACellAlreadyInThePdmEndsTheRun(bool partValid, bool cellInPdm)
        {
            // Case (false, false) is an invalid part with no cell. Case (true, true) is a valid
            // part whose cell already exists. Either way the run ends before any machine check, so
            // nothing is logged and no problems are added.
            var host = Run(Scenario(Machine(), TeBendingMethod.eNormal, mSuitableTools) with
            {
                PartValid = partValid,
                CellInPdm = cellInPdm
            });

            Assert.Empty(TcLogger.Log);
            Assert.Empty(CellProblems(host));
            // An existing cell stays in the PDM without problems, and a missing one is not
            // created.
            Assert.Equal(cellInPdm, host.PDM.GetNode(TcExampleHost.CellUri) != null);
            Assert.Null(host.PDM.GetNode(TcExampleHost.MachineParametersUri));
            Assert.Equal(0, TcBusyIndicatorHandler.Instance.RunningTasks);
        }

        [Fact]
        public void RunningAsATaskReachesTheSameResult()
        {
            var scenario = Scenario(Machine(TeFlatteningSide.eLeftRight), TeBendingMethod.eV, mSuitableTools);
            // The log is copied before the second run, because the static list is refilled by that
            // run. The comparison holds only if each run starts with an empty log.
            var direct = CellProblems(Run(scenario));
            var directLog = TcLogger.Log.ToList();

            // The same scenario, now run as a task, must give the same problems and log entries
            // and leave no task counted as running.
            var asTask = Run(scenario with { RunAsTask = true });

            Assert.Equal(direct, CellProblems(asTask));
            Assert.Equal(directLog, TcLogger.Log);
            Assert.Equal(0, TcBusyIndicatorHandler.Instance.RunningTasks);
        }

        [Theory]
        [InlineData(false, TeBendAcbType.eNone, false)]
        [InlineData(true, TeBendAcbType.eNone, true)]
        [InlineData(true, TeBendAcbType.eAcb, false)]
        public void AcbIsCheckedOnlyWhenActive(bool acbActive, TeBendAcbType supported, bool fails)
        {
            // Only the pair active ACB with an unsupported machine (eNone) adds the ACB problem.
            // An inactive ACB is never checked, and an ACB-capable machine passes.
            var host = Run(Scenario(Machine(acb: supported), TeBendingMethod.eNormal, mSuitableTools) with { AcbActive = acbActive });

            Assert.Equal(fails, CellProblems(host).Contains(NoAcb));
            Assert.Equal(fails, LoggedMessages().Contains("23383025 eError [M]"));
        }

        [Theory]
        [InlineData(TeBendingMethod.eV, TeBendDescription.eBending, 0, true)]
        [InlineData(TeBendingMethod.eCFold, TeBendDescription.eBending, 1e-9, true)]
        [InlineData(TeBendingMethod.eV, TeBendDescription.eFolding, 0, false)]
        [InlineData(TeBendingMethod.eCFold, TeBendDescription.eBending, 5, false)]
        [InlineData(TeBendingMethod.eNormal, TeBendDescription.eBending, 0, false)]
        public void IAxisDisplacementIsNeededOnLeftRightMachines(TeBendingMethod bendMethod, TeBendDescription lowerTool,
            double foldingInsertionXMm, bool fails)
        {
            // Expected results, all on a left-right machine: eV with a bending lower tool at
            // insertion 0 fails, and so does eCFold at 1e-9. A folding lower tool, an eCFold
            // insertion of 5 mm, or an eNormal bend passes.
            var host = Run(Scenario(Machine(TeFlatteningSide.eLeftRight), bendMethod,
                new TcScenarioTool("lower", BendDescription: lowerTool, FoldingInsertionXMm: foldingInsertionXMm)));

            Assert.Equal(fails, CellProblems(host).Contains(NoIAxis));
            Assert.Equal(fails, LoggedMessages().Contains("23383026 eError [M]"));
        }

        [Theory]
        [InlineData(TeFlatteningSide.eLeft, TeBendFlattening.eRight, true, false)]
        [InlineData(TeFlatteningSide.eLeft, TeBendFlattening.eLeft, true, true)]
        [InlineData(TeFlatteningSide.eRight, TeBendFlattening.eLeft, true, false)]
        [InlineData(TeFlatteningSide.eRight, TeBendFlattening.eRight, true, true)]
        [InlineData(TeFlatteningSide.eLeftRightIAxis, TeBendFlattening.eLeft, true, false)]
        [InlineData(TeFlatteningSide.eLeftRightIAxis, null, true, true)]
        [InlineData(TeFlatteningSide.eLeftRight, TeBendFlattening.eRight, true, true)]
        [InlineData(TeFlatteningSide.eLeft, TeBendFlattening.eRight, false, true)]
        public void FlatteningBarsAndUpperToolsMustSuitTheMachine(TeFlatteningSide machineSide, TeBendFlattening? barSide,
            bool upperFlatteningFlag, bool fails)
        {
            // The expected results pair machine side with bar side. A left machine passes with a
            // right bar but fails with a left one, and a right machine is the mirror case.
            // eLeftRightIAxis passes with a left bar but fails with no bar, and eLeftRight fails
            // with a right bar. Clearing the upper tool's flag fails even where the bar side would
            // pass.
            var tools = new List<TcScenarioTool> { new("upper", FlatteningFlag: upperFlatteningFlag), new("lower") };
            // A null bar side means no bar tool is added, not a bar with no side.
            if (barSide != null)
            {
                tools.Add(new TcScenarioTool("bar", Side: barSide.Value));
            }

            var host = Run(Scenario(Machine(machineSide), TeBendingMethod.eV, tools.ToArray()));

            Assert.Equal(fails, CellProblems(host).Contains(Flattening));
        }

        [Fact]
        public void FlatteningIsNotCheckedForPlainBendsOrFoldingToolLists()
        {
            // No tools are passed here, and still no flattening problem appears for an eNormal
            // bend.
            var plainBends = Run(Scenario(Machine(TeFlatteningSide.eLeftRight), TeBendingMethod.eNormal));
            Assert.DoesNotContain(Flattening, CellProblems(plainBends));

            // An eCFold bend whose lower tool is a folding tool skips the flattening check too,
            // even with a flagged upper tool and no bar.
            var foldingTools = Run(Scenario(Machine(TeFlatteningSide.eLeftRight), TeBendingMethod.eCFold,
                new TcScenarioTool("upper", FlatteningFlag: true), new TcScenarioTool("lower", BendDescription: TeBendDescription.eFolding)));
            Assert.DoesNotContain(Flattening, CellProblems(foldingTools));
        }

        [Theory]
        [InlineData(1000, null)]
        [InlineData(700.456, "23383029 eError [700.46, M, 1000]")]
        public void ThePressBeamMustHoldTheLongestBend(double maxBendingLengthMm, string message)
        {
            // Bends of 300, 1000 and 500 mm make 1000 the longest. A 1000 mm beam is enough, so
            // equal length passes. A 700.456 mm beam fails, and the entry reports it as 700.46,
            // then the machine name, then the 1000 mm bend.
            var scenario = Scenario(Machine(maxBendingLengthMm: maxBendingLengthMm), TeBendingMethod.eNormal, mSuitableTools) with
            {
                Bends = new List<TcScenarioBend> { new(TeBendingMethod.eNormal, 300), new(TeBendingMethod.eNormal, 1000), new(TeBendingMethod.eNormal, 500) }
            };

            var host = Run(scenario);

            Assert.Equal(message != null, CellProblems(host).Contains(PressBeam));
            // For the passing case message is null, so the log must not contain a null entry.
            Assert.Equal(message != null, LoggedMessages().Contains(message));
        }
    }
}
