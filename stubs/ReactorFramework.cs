// Stand-in for the bending CAD system's reactor and task framework: only the members the cell
// configuration reactor calls, and those the example host needs to set it up.
using System;
using System.Collections.Generic;
using Valdano.DradaRio.Common.Infrastructure.Logging;
using Valdano.DradaRio.CoreComponents.Interface.PDMManager;
using Valdano.DradaRio.CoreComponents.Interface.ReactorFramework;
using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
using Valdano.DradaRio.CoreComponents.ReactorFramework.Reactors;
using Valdano.DradaRio.CoreComponents.TaskFramework;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ReactorFramework;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.TaskFramework;

namespace Valdano.DradaRio.CoreComponents.Interface.ReactorFramework
{
    public interface TiReactorInfo
    {
        /// <summary>The reactor's output URIs, in the order the reactor commits to them.</summary>
        IEnumerable<Uri> OutputUriList { get; }
    }
}

namespace Valdano.DradaRio.ApplicationReactors
{
    public sealed class TcReactorInfo : TiReactorInfo
    {
        public TcReactorInfo(params Uri[] outputUris)
        {
            OutputUriList = outputUris;
        }

        public IEnumerable<Uri> OutputUriList { get; }
    }
}

namespace Valdano.DradaRio.CoreComponents.Interface.TaskFramework
{
    public interface TiTask
    {
        TcTaskToken Token { get; }
    }
}

namespace Valdano.DradaRio.CoreComponents.TaskFramework
{
    public sealed class TcTaskToken
    {
    }

    public sealed class TcTask : TiTask
    {
        public TcTask(TcTaskToken token)
        {
            Token = token;
        }

        public TcTaskToken Token { get; }
    }
}

namespace Valdano.DradaRio.CoreComponents.Interface.PDMManager
{
    public interface TiPDMManagerEventData
    {
    }
}

namespace Valdano.DradaRio.ReactorFramework
{
    public sealed class TcUpdateEventInfo
    {
    }
}

namespace Valdano.DradaRio.TaskFramework
{
    public sealed class TcTaskTypeIdentification
    {
        public TcTaskTypeIdentification(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public interface TiProblem
    {
        TcTaskTypeIdentification Identification { get; }
    }

    public sealed class TcProblem : TiProblem
    {
        public TcProblem(TcTaskTypeIdentification identification, TcBendTaskParam taskParam)
        {
            Identification = identification;
        }

        public TcTaskTypeIdentification Identification { get; }
    }
}

namespace Valdano.DradaRio.ReactorTaskData
{
    /// <summary>The nodes a problem concerns and the index of its bend; the reactor reads neither back.</summary>
    public sealed class TcBendTaskParam
    {
        public TcBendTaskParam(List<TcPDMObject> nodes, int bendIndex)
        {
        }
    }
}

namespace Valdano.DradaRio.CoreComponents.ReactorFramework.Reactors
{
    public abstract class TcReactorCore
    {
        protected TcReactorCore(TiReactorInfo reactorInfo, TiPDMManager pdmManager)
        {
            ReactorInfo = reactorInfo;
            PDMManager = pdmManager;
        }

        public TiReactorInfo ReactorInfo { get; }

        public TiPDMManager PDMManager { get; private set; }

        public IEnumerable<Uri> ActivationUris { get; private set; }

        /// <summary>The problem types the reactor can raise, filled by its constructor.</summary>
        public List<TcTaskTypeIdentification> ProblemIds { get; } = new List<TcTaskTypeIdentification>();

        public TcTaskToken TaskToken { get; private set; }

        /// <summary>The reactor's access to the PDM: in this stand-in the PDM manager itself.</summary>
        protected TiPDMManager PDMAccessor => PDMManager;

        public abstract bool StopExecution(bool processingComplete);

        public abstract bool IsTaskCompleted(TcTaskToken taskToken, TiTask task);

        public abstract void HandleNodeUpdate(TiPDMManagerEventData pdmManagerEventData, TcUpdateEventInfo eventUriInfo);

        public abstract void HandleNodeDeleted(TiPDMManagerEventData pdmManagerEventData);

        public abstract bool AbortReactor(TiTask task);

        public abstract void ExecuteReactor();

        public abstract void ExecuteReactor(TiTask task);

        public virtual bool SetUpReactorData(TiPDMManager pdmManager, IEnumerable<Uri> activationUriColl)
        {
            PDMManager = pdmManager;
            ActivationUris = activationUriColl;
            return true;
        }

        /// <summary>Runs the reactor for the task, committing under the task's token.</summary>
        protected void ExecuteTask(TiTask task)
        {
            TaskToken = task.Token;
            ExecuteReactor();
        }
    }
}

namespace Valdano.DradaRio.CoreComponents.MVVMLib
{
    /// <summary>The host's progress bar: each new value is shown with its text in the log.</summary>
    public sealed class TcProgressUpdater : IDisposable
    {
        private readonly int mMaximum;
        private readonly string mText;
        private int mProgress;

        public TcProgressUpdater(TcReactorCore reactor, int maximum, string text)
        {
            mMaximum = maximum;
            mText = text;
        }

        public int Progress
        {
            get => mProgress;
            set
            {
                if (value != mProgress)
                {
                    mProgress = value;
                    TcLogger.Log.Add($"progress {mText} {mProgress}/{mMaximum}");
                }
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace Valdano.DradaRio.WorkflowController
{
    /// <summary>Counts the running tasks; the host shows its busy indicator while any runs.</summary>
    public sealed class TcBusyIndicatorHandler
    {
        public static TcBusyIndicatorHandler Instance { get; } = new TcBusyIndicatorHandler();

        public int RunningTasks { get; private set; }

        public void RegisterTask()
        {
            RunningTasks++;
        }

        public void DeregisterTask()
        {
            RunningTasks--;
        }
    }
}
