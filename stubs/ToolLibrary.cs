// Stand-in for the bending CAD system's tool library, its bend technology types and its length
// units: the tools of each named tool list, and lengths in millimetres.
using System;
using System.Collections.Generic;
using System.Linq;
using Valdano.DradaRio.AppFW.BaseFramework.Units;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.ToolLibrary;
using Valdano.DradaRio.ResourceInfoProviders;
using Valdano.DradaRio.SystemFW;

namespace Valdano.DradaRio.AppFW.BaseFramework.Units
{
    public readonly record struct TcLength(double ValueMM) : IComparable<TcLength>
    {
        public double ToMilliMeter()
        {
            return ValueMM;
        }

        public int CompareTo(TcLength other)
        {
            return ValueMM.CompareTo(other.ValueMM);
        }
    }
}

namespace Valdano.DradaRio.SystemFW.Helper
{
    public static class TcAccuracy
    {
        private const double LengthToleranceMM = 1e-6;

        /// <summary>-1, 0 or 1 as the first length is shorter, the same within the tolerance, or longer.</summary>
        public static int CompareLengths(double first, double second)
        {
            return Math.Abs(first - second) <= LengthToleranceMM ? 0 : first.CompareTo(second);
        }
    }
}

namespace Valdano.DradaRio.SystemFW
{
    /// <summary>A technology enumeration value as the tool library hands it out.</summary>
    public sealed record TcEnumValue<T>(T EnumName) where T : struct, Enum;
}

namespace Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.BendLibrary
{
    public enum TeBendingMethod
    {
        eNormal,
        eV,
        eCFold
    }
}

namespace Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.ToolLibrary
{
    public enum TeBendFlattening
    {
        eLeft,
        eRight
    }

    public enum TeBendDescription
    {
        eBending,
        eFolding
    }

    public interface TiBendTool
    {
    }

    public interface TiBendToolUpper : TiBendTool
    {
        bool FlatteningFlag { get; }
    }

    public interface TiBendToolLower : TiBendTool
    {
        TcEnumValue<TeBendDescription> BendDescription { get; }

        TcLength FoldingInsertionPositionX { get; }
    }

    public interface TiBendToolFlatteningBar : TiBendTool
    {
        TcEnumValue<TeBendFlattening> BendFlattening { get; }
    }

    public sealed record TcBendToolUpper(bool FlatteningFlag) : TiBendToolUpper;

    public sealed record TcBendToolLower(TcEnumValue<TeBendDescription> BendDescription, TcLength FoldingInsertionPositionX)
        : TiBendToolLower;

    public sealed record TcBendToolFlatteningBar(TcEnumValue<TeBendFlattening> BendFlattening) : TiBendToolFlatteningBar;
}

namespace Valdano.DradaRio.TechnologyUtility
{
    public interface TiBendTechnologyProvider
    {
        TiBendToolCache GetCache();
    }

    public interface TiBendToolCache
    {
        IEnumerable<TiBendTool> GetAllBendToolsByToolList(string toolList);
    }

    /// <summary>The tool library: the tools of each named tool list.</summary>
    public sealed class TcBendToolLibrary : TiBendTechnologyProvider, TiBendToolCache
    {
        private readonly Dictionary<string, List<TiBendTool>> mToolLists;

        public TcBendToolLibrary(Dictionary<string, List<TiBendTool>> toolLists)
        {
            mToolLists = toolLists;
        }

        public TiBendToolCache GetCache()
        {
            return this;
        }

        public IEnumerable<TiBendTool> GetAllBendToolsByToolList(string toolList)
        {
            return toolList != null && mToolLists.TryGetValue(toolList, out var tools) ? tools : Enumerable.Empty<TiBendTool>();
        }
    }

    public static class TcBendTechnologyProviderFactory
    {
        /// <summary>The provider that serves the tool list: the tool library registered with the service locator.</summary>
        public static TiBendTechnologyProvider GetBendToolProvider(string toolList)
        {
            return TcRIPServiceLocator.GetRIPService<TiBendTechnologyProvider>();
        }
    }
}
