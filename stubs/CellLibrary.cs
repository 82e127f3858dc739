// Stand-in for the bending CAD system's cell library (the machine cell database) and its service
// locator. The licence answer of every entry is "not licensed", always.
using System;
using System.Collections.Generic;
using System.Linq;
using Valdano.DradaRio.AppFW.BaseFramework.Units;
using Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.CellLibrary;
using Valdano.DradaRio.ResourceInfoProviders;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ResourceInfoProviders;

namespace Valdano.DradaRio.ResourceInfoProviders
{
    public static class TcRIPServiceLocator
    {
        private static readonly Dictionary<Type, object> mServices = new Dictionary<Type, object>();

        public static void RegisterRIPService<T>(T service)
        {
            mServices[typeof(T)] = service;
        }

        public static T GetRIPService<T>()
        {
            return (T)mServices[typeof(T)];
        }
    }
}

namespace Valdano.DradaRio.Common.ServiceFacadeUtilityInterface.CellLibrary
{
    public enum TeBendAcbType
    {
        eNone,
        eAcb
    }

    public enum TeFlatteningSide
    {
        eLeft,
        eRight,
        eLeftRight,
        eLeftRightIAxis
    }

    public interface TiCellInfo
    {
        string Name { get; }

        string FullName { get; }

        bool IsLicensed { get; }
    }

    public interface TiBendCellInfo : TiCellInfo
    {
        TeBendAcbType SupportedAcbTypes { get; }

        TeFlatteningSide FlatteningSide { get; }

        TcLength MaxBendingLength { get; }
    }

    public sealed record TcBendCellInfo(string Name, string FullName, TeBendAcbType SupportedAcbTypes,
        TeFlatteningSide FlatteningSide, TcLength MaxBendingLength) : TiBendCellInfo
    {
        /// <summary>The host's licence answer: the stand-in licenses no machine.</summary>
        public bool IsLicensed => false;
    }

    public static class TcCellConfigurationEntityProvider
    {
        public static TcCellUtilityFacade GetCellUtilityFacade()
        {
            return new TcCellUtilityFacade(TcRIPServiceLocator.GetRIPService<TiCellConfigurationProvider>());
        }
    }

    /// <summary>Look-ups over the cell library that is registered with the service locator.</summary>
    public sealed class TcCellUtilityFacade
    {
        private readonly TiCellConfigurationProvider mProvider;

        public TcCellUtilityFacade(TiCellConfigurationProvider provider)
        {
            mProvider = provider;
        }

        public TiCellInfo CellInfoByFullName(string fullName)
        {
            return fullName == null ? null : AllCellInfos().FirstOrDefault(info => info.FullName == fullName);
        }

        public IEnumerable<TiCellInfo> AllCellInfos()
        {
            return mProvider.GetAllCellInfo();
        }
    }
}

namespace Valdano.DradaRio.ValdanoTechnologyInfra.ResourceInfoProviders
{
    public interface TiCellConfigurationProvider
    {
        /// <summary>The library's entries, in order.</summary>
        IEnumerable<TiCellInfo> GetAllCellInfo();

        /// <summary>The cell of the entry with its bend machine, or a null cell when the entry can't be loaded.</summary>
        Tuple<TcMachineCell, TcBendMachine> LoadCell(TiCellInfo cellInfo, TcModelerPart rootPart);
    }

    public sealed class TcCellLibrary : TiCellConfigurationProvider
    {
        private readonly List<TcBendCellInfo> mEntries;

        public TcCellLibrary(IEnumerable<TcBendCellInfo> entries)
        {
            mEntries = entries.ToList();
        }

        public IEnumerable<TiCellInfo> GetAllCellInfo()
        {
            return mEntries;
        }

        public Tuple<TcMachineCell, TcBendMachine> LoadCell(TiCellInfo cellInfo, TcModelerPart rootPart)
        {
            var index = mEntries.FindIndex(entry => entry.FullName == cellInfo.FullName);
            if (index < 0)
            {
                return Tuple.Create<TcMachineCell, TcBendMachine>(null, null);
            }

            var entry = mEntries[index];
            var bendMachine = new TcBendMachine(new TcMachineParameters(entry.MaxBendingLength));
            var cell = new TcMachineCell(entry.Name, bendMachine, rootPart, entry.FullName, index, string.Empty, string.Empty);
            return Tuple.Create(cell, bendMachine);
        }
    }
}
