// Stand-in for the bending CAD system's PDM (process data model): it keeps the part's nodes and the
// reactor's outputs by URI, finds them by type, and keeps each node's problems.
using System;
using System.Collections.Generic;
using System.Linq;
using Valdano.DradaRio.AppFW.BaseFramework.Units;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.BendLibrary;
using Valdano.DradaRio.CoreComponents.TaskFramework;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.TaskFramework;

namespace Valdano.DradaRio.CoreComponents.Interface.PDMManager
{
    public interface TiPDMManager
    {
        Uri GetNodeUri(TcPDMObject node);

        /// <summary>The node of type T, or null; writable asks for the copy in the reactor's (main) context.</summary>
        T GetPDMObject<T>(bool writable) where T : TcPDMObject;

        void AddProblemFor(TcPDMObject node, TiProblem problem);

        /// <summary>Removes the node's problems of the same identification.</summary>
        void RemoveProblemFor(TcPDMObject node, TiProblem problem);

        /// <summary>Stores the node under the output URI, where later reads find it.</summary>
        void CommitData(TcPDMObject node, Uri outputUri, TcTaskToken taskToken);
    }

    public sealed class TcPDMManager : TiPDMManager
    {
        private readonly Dictionary<Uri, TcPDMObject> mNodes = new Dictionary<Uri, TcPDMObject>();

        public void AddNode(Uri uri, TcPDMObject node)
        {
            mNodes[uri] = node;
        }

        public TcPDMObject GetNode(Uri uri)
        {
            return mNodes.TryGetValue(uri, out var node) ? node : null;
        }

        public Uri GetNodeUri(TcPDMObject node)
        {
            return mNodes.FirstOrDefault(entry => entry.Value == node).Key;
        }

        public T GetPDMObject<T>(bool writable) where T : TcPDMObject
        {
            // The stand-in has a single context: the main context's copy is the stored node itself.
            return mNodes.Values.OfType<T>().FirstOrDefault();
        }

        public void AddProblemFor(TcPDMObject node, TiProblem problem)
        {
            node.Problems.Add(problem);
        }

        public void RemoveProblemFor(TcPDMObject node, TiProblem problem)
        {
            node.Problems.RemoveAll(p => p.Identification.Name == problem.Identification.Name);
        }

        public void CommitData(TcPDMObject node, Uri outputUri, TcTaskToken taskToken)
        {
            AddNode(outputUri, node);
        }
    }
}

namespace Valdano.DradaRio.ProcessDataModel
{
    public abstract class TcPDMObject
    {
        public List<TcPDMObject> Children { get; } = new List<TcPDMObject>();

        public List<TiProblem> Problems { get; } = new List<TiProblem>();

        public IEnumerable<T> GetChildren<T>() where T : TcPDMObject
        {
            return Children.OfType<T>();
        }
    }

    public sealed class TcPart : TcPDMObject
    {
        public bool IsValid { get; init; }
    }

    public sealed class TcMfgAlternative : TcPDMObject
    {
        /// <summary>The full name of the machine cell chosen for the part, or empty.</summary>
        public string MachineName { get; init; }

        public bool IsAcbActive { get; init; }
    }

    public sealed class TcMfgPart : TcPDMObject
    {
        /// <summary>The name of the tool list the part is bent with.</summary>
        public string DefaultToolList { get; init; }
    }

    public sealed class TcCADPart : TcPDMObject
    {
        public List<TcBendFeature> Bends { get; } = new List<TcBendFeature>();
    }

    public sealed class TcBendFeature
    {
        public TeBendingMethod BendMethod { get; init; }

        public TcLength Length { get; init; }
    }
}

namespace Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel
{
    public sealed class TcMachineCell : TcPDMObject
    {
        /// <summary>
        /// A cell with its bend machine, none for an empty cell. The stand-in keeps only what is read
        /// back: not the root part it is loaded into, its full name, library index, description or version.
        /// </summary>
        public TcMachineCell(string name, TcBendMachine bendMachine, TcModelerPart rootPart, string fullName,
            long libraryIndex, string description, string version)
        {
            Name = name;
            if (bendMachine != null)
            {
                Children.Add(bendMachine);
            }
        }

        public string Name { get; }
    }

    public sealed class TcBendMachine : TcPDMObject
    {
        public TcBendMachine(TcMachineParameters machineParameters)
        {
            MachineParameters = machineParameters;
        }

        public TcMachineParameters MachineParameters { get; }
    }

    public sealed class TcMachineParameters : TcPDMObject
    {
        public TcMachineParameters(TcLength maxBendingLength)
        {
            MaxBendingLength = maxBendingLength;
        }

        public TcMachineParameters(TcMachineParameters other)
            : this(other.MaxBendingLength)
        {
        }

        public TcLength MaxBendingLength { get; }
    }
}
