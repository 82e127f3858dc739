/*
 * Chooses a bending machine cell for the current part, checks it against the part and its tools,
 * and loads it into the process data model. ExecuteReactor acts only when the PDM holds no machine
 * cell yet. It then creates an empty placeholder cell and picks a machine by name: the
 * manufacturing alternative's MachineName, or else the first entry of the cell library. It runs
 * the licensing, ACB, I-axis, flattening and press beam checks, and each failure commits a problem
 * on the placeholder. If every check passes, LoadMachineCell loads the cell from the database,
 * commits it to the first output URI and its machine parameters to the second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valdano.DradaRio.ApplicationReactors;
using Valdano.DradaRio.AppFW.BaseFramework;
using Valdano.DradaRio.AppFW.BaseFramework.Command;
using Valdano.DradaRio.AppFW.BaseFramework.Units;
using Valdano.DradaRio.AppFW.DocumentManagement;
using Valdano.DradaRio.CellConfigurationReactor.Properties;
using Valdano.DradaRio.Common.Infrastructure.Logging;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.CellLibrary;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.ToolLibrary;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.BendLibrary;
using Valdano.DradaRio.CoreComponents.Interface.ReactorFramework;
using Valdano.DradaRio.CoreComponents.Interface.PDMManager;
using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
using Valdano.DradaRio.CoreComponents.MVVMLib;
using Valdano.DradaRio.CoreComponents.ReactorFramework.Reactors;
using Valdano.DradaRio.CoreComponents.TaskFramework;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ReactorFramework;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
using Valdano.DradaRio.SystemFW;
using Valdano.DradaRio.SystemFW.Helper;
using Valdano.DradaRio.TaskFramework;
using Valdano.DradaRio.TechnologyUtility;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ResourceInfoProviders;
using Valdano.DradaRio.WorkflowController;
using Valdano.DradaRio.ResourceInfoProviders;


namespace Valdano.DradaRio.CellConfigurationReactor
{
    /// <summary>
    /// mMachineCell is shared by ExecuteReactor, the checks, CommitProblem, LoadMachineCell and
    /// HandleException, and each of them commits it to the first output URI. The field therefore
    /// has to be set before any of them runs.
    /// </summary>
    public sealed class TcCellConfigurationReactorCore : TcReactorCore
    {
        /// <summary>
        /// Message ids handed to TcMessageUtility. Each id is used for both the English log entry
        /// and the status report of one failure case.
        /// </summary>
        private const int MachineNotLoadedMessageId = 23383006;
        private const int MachineAcbNotSupportedMessageId = 23383025;
        private const int MachineIAxisNotSupportedMessageId = 23383026;
        private const int MachineIsNotLicensedMessageId = 23383027;
        private const int PressBeamLengthNotSufficientMessageId = 23383029;
        private const int MachineNameIncorrectMessageId = 23383033;
        private const int CellLibraryEmptyMessageId = 23383037;

        /// <summary>
        /// Holds the cell already in the PDM, the empty placeholder created in ExecuteReactor, or,
        /// after a successful load, the cell loaded from the database. Problems are attached to
        /// whichever of these is current.
        /// </summary>
        private TcMachineCell mMachineCell;
        /// <summary>
        /// Built from the MachineParameters of the loaded cell's first TcBendMachine child and
        /// committed to the second output URI. It is null when the loaded cell has no bend machine.
        /// </summary>
        private TcMachineParameters mMachineParameters;

        /// <summary>
        /// Indicates the state when no machine cell could be assigned
        /// </summary>
        private readonly TcTaskTypeIdentification mLoadCellProblem =
            new TcTaskTypeIdentification("CellConfiguration_MachineCellNotAssigned");

        /// <summary>
        /// Indicates the state when machine cell is being created however pressforce entered by user is out of pressforce range of machine cell
        /// </summary>
        private readonly TcTaskTypeIdentification mMachinePressForceProblem =
            new TcTaskTypeIdentification("CellConfiguration_InsufficientPressForce");

        /// <summary>
        /// Indicates the state when no machine is suitable as per requirement
        /// </summary>
        private readonly TcTaskTypeIdentification mNoSuitableMachineFound =
            new TcTaskTypeIdentification("CellConfiguration_InsufficientMachineCell");

        /// <summary>
        /// Indicates the state when machine is not suitable for the selected tools
        /// </summary>
        private readonly TcTaskTypeIdentification mMachineNotSuitableForSelectedTools =
            new TcTaskTypeIdentification("CellConfiguration_MachineNotSuitableForSelectedToolsProblem");

        /// <summary>
        /// Indicates the state when selected machine  is not suitable as per requirement
        /// </summary>
        private readonly TcTaskTypeIdentification mSelectedMachineNotSuitable =
            new TcTaskTypeIdentification("CellConfiguration_SelectedMachineNotSuitable");

        /// <summary>
        /// Indicates the state when selected machine is not licensed
        /// </summary>
        private readonly TcTaskTypeIdentification mSelectedMachineIsNotLicensed =
            new TcTaskTypeIdentification("CellConfiguration_SelectedMachineIsNotLicensed");

        /// <summary>
        /// Indicates the state when selected machine does not support ACB
        /// </summary>
        private readonly TcTaskTypeIdentification mSelectedMachineDoesNotSupportAcb =
            new TcTaskTypeIdentification("CellConfiguration_SelectedMachineDoesNotSupportAcb");

        /// <summary>
        /// Indicates the state when selected machine does not support I-axis displacement
        /// </summary>
        private readonly TcTaskTypeIdentification mSelectedMachineDoesNotFulfillIAxisDisplacementRequirements =
            new TcTaskTypeIdentification("CellConfiguration_SelectedMachineDoesNotSupportIAxisDisplacement");

        /// <summary>
        /// Indicates the state when assigned flattening bars are not supported by selected machine
        /// </summary>
        private readonly TcTaskTypeIdentification mSelectedMachineCannotBeUsedWithAssignedFlatteningBars =
            new TcTaskTypeIdentification("CellConfiguration_SelectedMachineCannotUseAssignedFlatteningBars");

        /// <summary>
        /// Indicates the state when selected machine does not have sufficient pressbeam length
        /// </summary>
        private readonly TcTaskTypeIdentification mSelectedMachineDoesNotFulfillPressBeamLengthRequirements =
            new TcTaskTypeIdentification("CellConfiguration_SelectedMachineHasInsufficientPressBeamLength");

        /// <summary>
        /// Problem identifications are registered at construction, so ProblemIds holds them before
        /// any execution starts.
        /// </summary>
        public TcCellConfigurationReactorCore(TiReactorInfo reactorInfo, TiPDMManager pdmManager)
            : base(reactorInfo, pdmManager)
        {
            // Has to follow the base constructor, which sets up the ProblemIds collection this
            // call adds to.
            AddProblems();
        }

        /// <summary>
        /// The reactor keeps no running work, so stopping, task completion and aborting all return
        /// true without any checks.
        /// </summary>
        public override bool StopExecution(bool processingComplete)
        {
            return true;
        }

        public override bool IsTaskCompleted(TcTaskToken taskToken, TiTask task)
        {
            return true;
        }

        /// <summary>
        /// Node updates and deletions are ignored; the reactor does its work only when
        /// ExecuteReactor is called.
        /// </summary>
        public override void HandleNodeUpdate(
            TiPDMManagerEventData pdmManagerEventData, TcUpdateEventInfo eventUriInfo)
        {
        }

        public override void HandleNodeDeleted(TiPDMManagerEventData pdmManagerEventData)
        {
        }

        public override bool AbortReactor(TiTask task)
        {
            return true;
        }

        /// <summary>
        /// Set up reactor data
        /// </summary>
        /// <param name="pdmManager">PDM manager</param>
        /// <param name="activationUriColl">URI collection for activation</param>
        public override bool SetUpReactorData(TiPDMManager pdmManager, IEnumerable<Uri> activationUriColl)
        {
            return base.SetUpReactorData(pdmManager, activationUriColl);
        }

        /// <summary>
        /// Registering and deregistering the busy indicator in try/finally keeps the indicator from
        /// staying on after an early return or an exception. Progress runs from 0 to 50 once a
        /// machine is chosen and to 100 after the load. When a cell already exists, progress is
        /// never advanced.
        /// </summary>
        public override void ExecuteReactor()
        {
            TcBusyIndicatorHandler.Instance.RegisterTask();
            try
            {
                using(TcProgressUpdater update = new TcProgressUpdater(this, 100, CellCOnfigurationReactorResource.LOADING_MACHINE_CELL))
                {
                    // Without a valid part there is nothing to configure, so the method returns
                    // before touching the machine cell.
                    var part = PDMAccessor.GetPDMObject<TcPart>(false);
                    if (!part.IsValid)
                        return;

                    // A machine cell already in the PDM is left untouched. A machine is only
                    // chosen and loaded when none is found.
                    mMachineCell = PDMAccessor.GetPDMObject<TcMachineCell>(true);
                    if (mMachineCell == null)
                    {
                        // The empty placeholder gives CommitProblem and LoadMachineCell an object
                        // to attach problems to and commit before a real cell exists.
                        mMachineCell = new TcMachineCell(string.Empty, null, null, string.Empty, 0L, string.Empty, string.Empty);
                        // Null here means that no machine was found or that at least one check
                        // failed. In both cases the placeholder stays with whatever problems were
                        // committed on it, and nothing is loaded.
                        var machineCell = GetMachineToLoad();
                        update.Progress += 50;
                        if (machineCell != null)
                        {
                            LoadMachineCell(machineCell);
                        }
                        update.Progress += 50;
                    }

                }
            }
            finally
            {
                TcBusyIndicatorHandler.Instance.DeregisterTask();
            }

        }

        /// <summary>
        /// Runs ExecuteTask inside the same busy-indicator register/deregister pair as the
        /// parameterless overload.
        /// </summary>
        public override void ExecuteReactor(TiTask task)
        {
            TcBusyIndicatorHandler.Instance.RegisterTask();
            try
            {
                ExecuteTask(task);
            }
            finally
            {
                TcBusyIndicatorHandler.Instance.DeregisterTask();
            }
        }

        /// <summary>
        /// Fails only when the machine's SupportedAcbTypes is eNone; any other value passes.
        /// GetMachineToLoad calls this only when ACB is active on the manufacturing alternative.
        /// </summary>
        private static bool IsMachineFulfillingAcbSupportRequirements(TiBendCellInfo machine)
        {
            var result = machine.SupportedAcbTypes != TeBendAcbType.eNone;

            if(!result)
            {
                TcMessageUtility.LogMessageInEnglish( 
                    MachineAcbNotSupportedMessageId, 
                    TeLoggingLevel.eError, machine.Name);
                TcMessageUtility.ReportStatus(
                    MachineAcbNotSupportedMessageId, 
                    TeMessageType.eError, machine.Name);
            }
            
            return result;
        }

        /// <summary>
        /// Relies on the cell library's IsLicensed flag. On failure it logs and reports the machine
        /// name without committing anything; the caller commits the problem.
        /// </summary>
        private static bool IsMachineFulfillingLicensingRequirements(TiCellInfo machine)
        {
            var result = machine.IsLicensed;

            if(!result)
            {
                TcMessageUtility.LogMessageInEnglish(
                    MachineIsNotLicensedMessageId, 
                    TeLoggingLevel.eError, machine.Name);
                TcMessageUtility.ReportStatus(MachineIsNotLicensedMessageId, 
                    TeMessageType.eError, machine.Name);
            }
            
            return result;
        }

        /// <summary>
        /// Adds the problem identifications to the base ProblemIds collection; the constructor
        /// calls this once.
        /// </summary>
        private void AddProblems()
        {
            ProblemIds.Add(mLoadCellProblem);
            ProblemIds.Add(mMachinePressForceProblem);
            ProblemIds.Add(mNoSuitableMachineFound);
            ProblemIds.Add(mSelectedMachineNotSuitable);
            ProblemIds.Add(mMachineNotSuitableForSelectedTools);
            ProblemIds.Add(mSelectedMachineDoesNotSupportAcb);
            ProblemIds.Add(mSelectedMachineDoesNotFulfillPressBeamLengthRequirements);
            ProblemIds.Add(mSelectedMachineDoesNotFulfillIAxisDisplacementRequirements);
            ProblemIds.Add(mSelectedMachineCannotBeUsedWithAssignedFlatteningBars);
        }

        /// <summary>
        /// Every check runs even after an earlier one fails. As a result each failing check commits
        /// its own problem and reports its own message, not just the first failure. A failed name
        /// lookup commits no problem, only a message.
        /// </summary>
        private TiBendCellInfo GetMachineToLoad()
        {
            string name = null;
            bool problemFound = false;

            var mfgAlternative = PDMAccessor.GetPDMObject<TcMfgAlternative>(false);
            // A manufacturing alternative with a non-empty MachineName wins. A missing alternative
            // or an empty name falls back to the library.
            if (mfgAlternative != null && !string.IsNullOrEmpty(mfgAlternative.MachineName))
            {
                name = mfgAlternative.MachineName;
            }
            else
            {
                // The fallback takes the FullName of the first cell the configuration provider
                // returns. If the provider returns none, name stays null.
                var defaultCellInfo = TcRIPServiceLocator.GetRIPService<TiCellConfigurationProvider>().GetAllCellInfo().FirstOrDefault();
                if (defaultCellInfo != null)
                {
                    name = defaultCellInfo.FullName;
                }
            }

            // The as cast turns a cell info that is not a TiBendCellInfo into null, so such a cell
            // goes to the empty-library or wrong-name branch below.
            var machine =
                TcCellConfigurationEntityProvider.GetCellUtilityFacade().CellInfoByFullName(name) as TiBendCellInfo;
            if (machine != null)
            {
                // Every problem committed here carries one task parameter built from an empty PDM
                // object list and 0.
                var taskParam = new TcBendTaskParam(new List<TcPDMObject> {}, 0);
                if (!IsMachineFulfillingLicensingRequirements(machine))
                {
                    CommitProblem(new TcProblem(mSelectedMachineIsNotLicensed, taskParam));
                    problemFound = true;
                }

                // The ACB check is skipped when there is no manufacturing alternative or when ACB
                // is inactive on it.
                if (mfgAlternative != null && mfgAlternative.IsAcbActive)
                {
                    if (!IsMachineFulfillingAcbSupportRequirements(machine))
                    {
                        CommitProblem(new TcProblem(mSelectedMachineDoesNotSupportAcb, taskParam));
                        problemFound = true;
                    }
                }

                if (!IsMachineFulfillingIAxisDisplacementRequirements(machine))
                {
                    CommitProblem(new TcProblem(mSelectedMachineDoesNotFulfillIAxisDisplacementRequirements, taskParam));
                    problemFound = true;
                }

                // A failure in either the flattening-bar match or the upper-tool check commits the
                // same problem. Because || short-circuits, the upper tools are only examined when
                // the bars match.
                if (!AreAssignedFlatteningBarsMatchingWithMachineSettings(machine) ||
                    !AreUpperToolsSuitableForFolding())
                {
                    CommitProblem(new TcProblem(mSelectedMachineCannotBeUsedWithAssignedFlatteningBars, taskParam));
                    problemFound = true;
                }
                
                if (!IsMachineFulfillingPressBeamLengthRequirements(machine))
                {
                    CommitProblem(new TcProblem(mSelectedMachineDoesNotFulfillPressBeamLengthRequirements, taskParam));
                    problemFound = true;
                }
            }
            else if (!TcCellConfigurationEntityProvider.GetCellUtilityFacade().AllCellInfos().Any())
            {
                TcMessageUtility.LogMessageInEnglish(CellLibraryEmptyMessageId, TeLoggingLevel.eError);
                TcMessageUtility.ReportStatus(CellLibraryEmptyMessageId, TeMessageType.eError);
            }
            else
            {
                TcMessageUtility.LogMessageInEnglish(MachineNameIncorrectMessageId, TeLoggingLevel.eError, name);
                TcMessageUtility.ReportStatus(MachineNameIncorrectMessageId, TeMessageType.eError, name);
            }

            // Any failed check discards the machine, so no cell gets loaded.
            // The problems already committed on the empty placeholder cell remain as the reactor's
            // output.
            if(problemFound)
                machine = null;
            
            return machine;
        }

        /// <summary>
        /// Commits the given problem to the current machine cell
        /// </summary>
        /// <param name="problem"> Problem to be committed</param>
        private void CommitProblem(TiProblem problem)
        {
            // The problem is committed at once to the first output URI. With several failing
            // checks, the cell is committed once per problem, each time carrying all the problems
            // added so far.
            PDMAccessor.AddProblemFor(mMachineCell, problem);
            PDMAccessor.CommitData(mMachineCell, ReactorInfo.OutputUriList.ElementAt(0), TaskToken);
        }

        /// <summary>
        /// Checks whether the given machine is fulfilling the I axis displacement requirements
        /// </summary>
        /// <param name="machine"> Selected machine cell</param>
        private bool IsMachineFulfillingIAxisDisplacementRequirements(TiBendCellInfo machine)
        {
            bool result = true;

            var part = PDMAccessor.GetPDMObject<TcCADPart>(false);
            var mfgPart = PDMAccessor.GetPDMObject<TcMfgPart>(false);

            // Fails only when all three conditions hold: the part has at least one eV or eCFold
            // bend, the machine flattens on eLeftRight, and the default tool list has no
            // qualifying lower folding tool. For example, a CFold part on an eLeftRight machine
            // fails if its lower tools are all non-folding with an insertion X of 0 mm.
            if (part.Bends.Any(item =>
                       item.BendMethod == TeBendingMethod.eV || item.BendMethod == TeBendingMethod.eCFold) &&
                machine.FlatteningSide == TeFlatteningSide.eLeftRight &&
                !DoesToolListContainFoldingToolsWithoutIAxisDisplacement(mfgPart.DefaultToolList))
            {
                result = false;
                TcMessageUtility.LogMessageInEnglish(
                    MachineIAxisNotSupportedMessageId,
                    TeLoggingLevel.eError, machine.Name);
                TcMessageUtility.ReportStatus(
                    MachineIAxisNotSupportedMessageId,
                    TeMessageType.eError, machine.Name);
            }

            return result;
        }

        /// <summary>
        /// Checks whether the flattening bars in the tool list match the flattening side of the selected machine
        /// for parts with flattening bends
        /// </summary>
        /// <param name="machine"> Selected machine cell</param>
        private bool AreAssignedFlatteningBarsMatchingWithMachineSettings(TiBendCellInfo machine)
        {
            // Parts with no eV or eCFold bend need no flattening bars and pass.
            if (!PDMAccessor.GetPDMObject<TcCADPart>(false).Bends.Any(item =>
                    item.BendMethod == TeBendingMethod.eV || item.BendMethod == TeBendingMethod.eCFold))
            {
                return true;
            }

            var mfgPart = PDMAccessor.GetPDMObject<TcMfgPart>(false);
            // A default tool list with a qualifying lower folding tool also passes, without any
            // look at the flattening bars.
            if (DoesToolListContainFoldingToolsWithoutIAxisDisplacement(mfgPart.DefaultToolList))
            {
                return true;
            }

            // Flattening bars are taken from all the bend tools resolved for the part's default
            // tool list.
            var bendFlatteningBars =
                TcRIPServiceLocator.GetRIPService<TiBendTechnologyProvider>().GetCache().GetAllBendToolsByToolList(mfgPart.DefaultToolList)
                    .OfType<TiBendToolFlatteningBar>().ToList();

            // Each flattening side needs a different bar. An eLeft machine needs at least one
            // eRight bar, an eRight machine an eLeft bar, and an eLeftRightIAxis machine any bar
            // at all. Any other side, eLeftRight included, or a missing matching bar, ends at
            // false. For example, an eLeft machine with only eLeft bars fails.
            if (machine.FlatteningSide == TeFlatteningSide.eLeft)
            {
                if (bendFlatteningBars.Any(t => t.BendFlattening.EnumName == TeBendFlattening.eRight))
                {
                    return true;
                }
            }

            if (machine.FlatteningSide == TeFlatteningSide.eRight)
            {
                if (bendFlatteningBars.Any(t => t.BendFlattening.EnumName == TeBendFlattening.eLeft))
                {
                    return true;
                }
            }

            if (machine.FlatteningSide == TeFlatteningSide.eLeftRightIAxis)
            {
                if (bendFlatteningBars.Any())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether the tool list of the part contains an upper tool
        /// suitable for flattening
        /// </summary>
        private bool AreUpperToolsSuitableForFolding()
        {
            // Parts with no eV or eCFold bend pass. Otherwise at least one upper tool in the
            // default tool list must have FlatteningFlag set. A tool list with no upper tools
            // fails, because Any on an empty list is false.
            if (!PDMAccessor.GetPDMObject<TcCADPart>(false).Bends.Any(item =>
                    item.BendMethod == TeBendingMethod.eV || item.BendMethod == TeBendingMethod.eCFold))
            {
                return true;
            }

            var mfgPart = PDMAccessor.GetPDMObject<TcMfgPart>(false);

            var upperBendFlatteningTools =
                TcRIPServiceLocator.GetRIPService<TiBendTechnologyProvider>().GetCache().GetAllBendToolsByToolList(mfgPart.DefaultToolList)
                    .OfType<TiBendToolUpper>().ToList();

            return upperBendFlatteningTools.Any(t => t.FlatteningFlag);
        }

        /// <summary>
        /// Checks whether the tool list contains lower folding tools without i-axis displacement
        /// </summary>
        /// <param name="toolList">Tool list</param>
        private bool DoesToolListContainFoldingToolsWithoutIAxisDisplacement(string toolList)
        {
            // Only lower tools of the tool list are considered, through a provider obtained from
            // the factory for that tool list.
            var bendToolsInToolList = TcBendTechnologyProviderFactory.GetBendToolProvider(toolList).GetCache().
                GetAllBendToolsByToolList(toolList).OfType<TiBendToolLower>();

            // Returns true as soon as any lower tool is described as eFolding. Otherwise it
            // returns whether any lower tool has a FoldingInsertionPositionX other than 0 mm,
            // compared with TcAccuracy's length tolerance rather than exact equality. For example,
            // non-folding tools at 0 mm and 12 mm give true, all at 0 mm give false, and an empty
            // list gives false.
            if (!bendToolsInToolList.Any(lt => lt.BendDescription.EnumName == TeBendDescription.eFolding))
            {
                return bendToolsInToolList.Any(t =>
                    TcAccuracy.CompareLengths(t.FoldingInsertionPositionX.ToMilliMeter(), 0) != 0);
            }
            return true;
        }

        private bool DoesToolListContainUpperFoldingTools(string toolList)
        {
            // Uses the same test as DoesToolListContainFoldingToolsWithoutIAxisDisplacement on the
            // lower tools of the given tool list.
            var bendToolsInToolList = TcBendTechnologyProviderFactory.GetBendToolProvider(toolList).GetCache().
                GetAllBendToolsByToolList(toolList).OfType<TiBendToolLower>();

            if (!bendToolsInToolList.Any(lt => lt.BendDescription.EnumName == TeBendDescription.eFolding))
            {
                return bendToolsInToolList.Any(t =>
                    TcAccuracy.CompareLengths(t.FoldingInsertionPositionX.ToMilliMeter(), 0) != 0);
            }
            return true;
        }

        /// <summary>
        /// Checks whether the press beam length of the selected machine is sufficient for bending the part
        /// </summary>
        /// <param name="machine"> Selected machine cell</param>
        private bool IsMachineFulfillingPressBeamLengthRequirements(TiBendCellInfo machine)
        {
            // Both sides are compared in millimetres, and equal lengths pass. On failure the
            // message receives the machine's maximum bending length rounded to two decimals, the
            // machine name and the required length rounded to two decimals, in that order.
            var requiredPressBeamLength = GetRequiredPressBeamLength();
            var result = requiredPressBeamLength <= machine.MaxBendingLength.ToMilliMeter();

            if(!result)
            {
                TcMessageUtility.LogMessageInEnglish(PressBeamLengthNotSufficientMessageId, TeLoggingLevel.eError,
                    Math.Round(machine.MaxBendingLength.ToMilliMeter(), 2).ToString(), machine.Name, Math.Round(requiredPressBeamLength, 2).ToString());
                TcMessageUtility.ReportStatus(PressBeamLengthNotSufficientMessageId, TeMessageType.eError,
                    Math.Round(machine.MaxBendingLength.ToMilliMeter(), 2).ToString(), machine.Name, Math.Round(requiredPressBeamLength, 2).ToString());
            }

            return result;
        }

        /// <summary>
        /// Gets the press beam length required for the part for bending based on
        /// length required for max bend.
        /// </summary>
        private double GetRequiredPressBeamLength()
        {
            var part = PDMAccessor.GetPDMObject<TcCADPart>(false);

            // A missing CAD part or a part without bends needs no press beam length. A result of 0
            // passes any machine whose MaxBendingLength is not negative.
            if (part == null)
                return 0;

            var bendFeatures = part.Bends.ToList();

            if (!bendFeatures.Any())
                return 0;

            // The longest bend decides: the bend lengths are compared in their own type, and only
            // the maximum is converted through ValueMM. For example, bends of 800 mm and 1200 mm
            // require 1200 mm.
            return bendFeatures
                .Select(t => t.Length).Max().ValueMM;
        }

        /// <summary>
        /// Loads the machine cell from database given the entry and imports the metadata to the
        /// current cell configuration reactor core part
        /// </summary>
        /// <param name="machineCellInfo">Cell library entry of the machine cell</param>
        private void LoadMachineCell(TiCellInfo machineCellInfo)
        {
            // The load runs as a command manager task named "Load cell", with its own progress set
            // to 50 before the database load, 85 after it and 100 after the commit. Whether the
            // load succeeds or returns null, the current mMachineCell is committed to the first
            // output URI.
            TcComponentRegistry.Instance.GetRegisteredComponent<TiCommandManager>().
            ExecuteTask("Load cell", () =>
                {
                    using(TcProgressUpdater update = new TcProgressUpdater(this, 100, CellCOnfigurationReactorResource.LOADING_MACHINE_CELL))
                    {
                        try
                        {
                            update.Progress = 50;
                            // A null result counts as a failed load and goes to the else branch
                            // below.
                            var machineCellToLoad = LoadMachineCellFromDatabase(machineCellInfo);
                            update.Progress = 85;
                            if (machineCellToLoad != null)
                            {
                                var taskParam = new TcBendTaskParam(new List<TcPDMObject> {}, 0);
                                var problem = new TcProblem(mLoadCellProblem, taskParam);
                                // The load-cell problem is removed from the placeholder before
                                // mMachineCell is replaced by the loaded cell, so the removal
                                // targets the placeholder.
                                PDMAccessor.RemoveProblemFor(mMachineCell, problem);
                                mMachineCell = machineCellToLoad;

                                mMachineParameters = PDMAccessor.GetPDMObject<TcMachineParameters>(true);
                                var bendMachine = mMachineCell.GetChildren<TcBendMachine>().FirstOrDefault();
                                // The parameters come from the first TcBendMachine child of the
                                // loaded cell. Without one, null is what gets committed to the
                                // second output URI.
                                mMachineParameters = bendMachine != null ? new TcMachineParameters(bendMachine.MachineParameters) : null;
                                PDMAccessor.GetPDMObject<TcMachineParameters>(true); // to ensure that the clone gets created as a child of main context
                                PDMAccessor.CommitData(mMachineParameters, ReactorInfo.OutputUriList.ElementAt(1), TaskToken);
                            }
                            else
                            {
                                var taskParam = new TcBendTaskParam(new List<TcPDMObject> {}, 0);
                                var problem = new TcProblem(mLoadCellProblem, taskParam);
                                // On a null load, the load-cell problem goes onto the placeholder
                                // and the not-loaded message is both reported and logged.
                                PDMAccessor.AddProblemFor(mMachineCell, problem);   
                                TcMessageUtility.ReportStatus(MachineNotLoadedMessageId, TeMessageType.eError);
                                TcMessageUtility.LogMessageInEnglish(MachineNotLoadedMessageId, TeLoggingLevel.eError);
                            }
                            
                            PDMAccessor.GetPDMObject<TcMachineCell>(true); // to ensure that the clone gets created as a child of main context
                            // The first output URI receives either the loaded cell or the
                            // placeholder carrying its load problem.
                            PDMAccessor.CommitData(mMachineCell, ReactorInfo.OutputUriList.FirstOrDefault(), TaskToken);
                            update.Progress = 100;
                        }
                        catch (InvalidOperationException exception)
                        {
                            // Only InvalidOperationException, ArgumentException and
                            // FileNotFoundException are caught here. Each ends in the same
                            // not-loaded outcome as a null load; other exception types propagate
                            // out of the task.
                            HandleException(exception);
                        }
                        catch (ArgumentException exception)
                        {
                            HandleException(exception);
                        }
                        catch (FileNotFoundException exception)
                        {
                            HandleException(exception);
                        }
                        finally
                        {
                            update.Dispose();
                        }
                    }
                });
        }

        /// <summary>
        /// Reports and logs the not-loaded message and logs the exception itself when one is given.
        /// It then adds the load-cell problem to the current mMachineCell and commits that cell to
        /// the first output URI. If the exception occurs after the swap, the current cell is the
        /// loaded one, not the placeholder.
        /// </summary>
        private void HandleException(Exception exception)
        {
            TcMessageUtility.ReportStatus(MachineNotLoadedMessageId, TeMessageType.eError);
            TcMessageUtility.LogMessageInEnglish(MachineNotLoadedMessageId, TeLoggingLevel.eError);
            if (exception != null)
            {
                TcLogger.LogMessage(exception, TeLoggingLevel.eError);
            }

            var taskParam = new TcBendTaskParam(new List<TcPDMObject> {}, 0);
            var problem = new TcProblem(mLoadCellProblem, taskParam);
            PDMAccessor.AddProblemFor(mMachineCell, problem);
            PDMAccessor.GetPDMObject<TcMachineCell>(true); // to ensure that the clone gets created as a child of main context
            PDMAccessor.CommitData(mMachineCell, ReactorInfo.OutputUriList.FirstOrDefault(), TaskToken);
        }

        /// <summary>
        /// Gets the machine cell from database based on given cell library entry
        /// </summary>
        /// <param name="machineCellInfo"> Cell library entry of the machine cell</param>
        private TcMachineCell LoadMachineCellFromDatabase(TiCellInfo machineCellInfo)
        {
            // LoadCell returns a tuple, and only its first item, the machine cell, is used. The
            // current document's root part is passed along with the library entry.
            return TcRIPServiceLocator.GetRIPService<TiCellConfigurationProvider>().LoadCell(machineCellInfo, GetRootPart()).Item1;
        }

        /// <summary>
        /// Gets the rootpart of current part
        /// </summary>
        private TcModelerPart GetRootPart()
        {
            // The document is found through the node URI of the manufacturing part. When no
            // document matches, the null-conditional yields null, and that null root part is what
            // LoadCell receives.
            var documentManager = TcComponentRegistry.Instance.GetRegisteredComponent<TiDocumentManager>();

            var part = PDMAccessor.GetPDMObject<TcMfgPart>(false);
            var doc = documentManager.GetDocument(PDMManager.GetNodeUri(part));

            return doc?.RootPart;
        }
    }
}
