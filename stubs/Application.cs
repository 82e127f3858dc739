// Stand-in for the bending CAD system's application services: components, commands, documents,
// the log and the status bar. No message catalogue is rebuilt: messages keep their id and arguments.
using System;
using System.Collections.Generic;
using Valdano.DradaRio.AppFW.BaseFramework.Command;
using Valdano.DradaRio.AppFW.DocumentManagement;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;

namespace Valdano.DradaRio.AppFW.BaseFramework
{
    public sealed class TcComponentRegistry
    {
        private readonly Dictionary<Type, object> mComponents = new Dictionary<Type, object>();

        public static TcComponentRegistry Instance { get; } = new TcComponentRegistry();

        public void RegisterComponent<T>(T component)
        {
            mComponents[typeof(T)] = component;
        }

        public T GetRegisteredComponent<T>()
        {
            return (T)mComponents[typeof(T)];
        }
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.Command
{
    public interface TiCommandManager
    {
        /// <summary>Runs the action as the named command.</summary>
        void ExecuteTask(string commandName, Action action);
    }

    public sealed class TcCommandManager : TiCommandManager
    {
        public void ExecuteTask(string commandName, Action action)
        {
            action();
        }
    }
}

namespace Valdano.DradaRio.SpaceClaimInfra.GeometryFramework
{
    /// <summary>The modeler's root part of a document.</summary>
    public sealed class TcModelerPart
    {
    }
}

namespace Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface
{
    public sealed class TcDocument
    {
        public TcDocument(TcModelerPart rootPart)
        {
            RootPart = rootPart;
        }

        public TcModelerPart RootPart { get; }
    }
}

namespace Valdano.DradaRio.AppFW.DocumentManagement
{
    public interface TiDocumentManager
    {
        /// <summary>The document open for the node under the URI, or null.</summary>
        TcDocument GetDocument(Uri nodeUri);
    }

    public sealed class TcDocumentManager : TiDocumentManager
    {
        private readonly Dictionary<Uri, TcDocument> mDocuments = new Dictionary<Uri, TcDocument>();

        public void OpenDocument(Uri nodeUri, TcDocument document)
        {
            mDocuments[nodeUri] = document;
        }

        public TcDocument GetDocument(Uri nodeUri)
        {
            return nodeUri != null && mDocuments.TryGetValue(nodeUri, out var document) ? document : null;
        }
    }
}

namespace Valdano.DradaRio.Common.Infrastructure.Logging
{
    public enum TeLoggingLevel
    {
        eInfo,
        eWarning,
        eError
    }

    public enum TeMessageType
    {
        eInfo,
        eWarning,
        eError
    }

    public static class TcLogger
    {
        /// <summary>The log, a line an entry.</summary>
        public static List<string> Log { get; } = new List<string>();

        public static void LogMessage(Exception exception, TeLoggingLevel level)
        {
            Log.Add($"{level} {exception.GetType().Name}: {exception.Message}");
        }
    }

    public static class TcMessageUtility
    {
        /// <summary>What the status bar showed, a line a report.</summary>
        public static List<string> StatusReports { get; } = new List<string>();

        public static void LogMessageInEnglish(int messageId, TeLoggingLevel level, params string[] arguments)
        {
            TcLogger.Log.Add(Format(messageId, level.ToString(), arguments));
        }

        public static void ReportStatus(int messageId, TeMessageType type, params string[] arguments)
        {
            StatusReports.Add(Format(messageId, type.ToString(), arguments));
        }

        private static string Format(int messageId, string level, string[] arguments)
        {
            return $"{messageId} {level} [{string.Join(", ", arguments)}]";
        }
    }
}
