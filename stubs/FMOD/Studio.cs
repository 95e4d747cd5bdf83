// Stand-in for the FMOD Studio API (FMOD for Unity), not the real thing: it plays nothing and keeps the values set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FMOD
{
    [Serializable]
    public struct GUID : IEquatable<GUID>
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;
        public override bool Equals(object obj) => obj is GUID other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);
        public static bool operator ==(GUID a, GUID b) => a.Equals(b);
        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
    }
}

namespace FMOD.Studio
{
    [Serializable]
    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

    /// <summary>A mixer bus: keeps its volume and mute flag.</summary>
    public class Bus
    {
        private readonly string _path;
        private float _volume = 1;
        private bool _mute;

        internal Bus(string path) => _path = path;

        public void getPath(out string path) => path = _path;
        public void getVolume(out float volume) => volume = _volume;
        public void setVolume(float volume) => _volume = volume;
        public void setMute(bool mute) => _mute = mute;
    }

    /// <summary>A bank: lists the buses it holds.</summary>
    public class Bank
    {
        private readonly Func<IEnumerable<Bus>> _buses;

        internal Bank(Func<IEnumerable<Bus>> buses) => _buses = buses;

        public void getBusList(out Bus[] buses) => buses = _buses().ToArray();
    }

    public class System
    {
        private readonly Bank[] _banks;

        internal System(params Bank[] banks) => _banks = banks;

        public void getBankList(out Bank[] banks) => banks = (Bank[])_banks.Clone();
    }

    public struct EventDescription
    {
        private readonly GUID _id;

        internal EventDescription(GUID id) => _id = id;

        public void getID(out GUID id) => id = _id;
    }

    /// <summary>A started event: silent, keeps its parameter values until stopped.</summary>
    public class EventInstance
    {
        private readonly Dictionary<(uint, uint), float> _parameters = new();

        internal bool IsPlaying { get; set; }

        public void setParameterByID(PARAMETER_ID id, float value) => _parameters[(id.data1, id.data2)] = value;
    }
}
