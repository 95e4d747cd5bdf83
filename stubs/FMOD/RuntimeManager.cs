// Stand-in for FMOD for Unity's RuntimeManager and EventReference, not the real thing: nothing is played.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;
    }

    public static class RuntimeManager
    {
        /// <summary>The mixer buses the game's banks declare (those its scripts name); others are made when asked for.</summary>
        private static readonly string[] BankBuses = { "bus:/", "bus:/Music", "bus:/SFX", "bus:/Ambiance" };
        private static readonly Dictionary<string, Bus> _buses = new();

        /// <summary>One bank holding the declared buses and every bus asked for: no bank files are loaded.</summary>
        public static FMOD.Studio.System StudioSystem { get; } = new(new Bank(() =>
        {
            foreach (var path in BankBuses) GetBus(path);
            return _buses.Values;
        }));

        public static bool IsMuted { get; private set; }

        public static void MuteAllEvents(bool muted) => IsMuted = muted;

        /// <summary>As a new process: buses back at full volume, nothing muted.</summary>
        internal static void Reset()
        {
            _buses.Clear();
            IsMuted = false;
        }

        public static Bus GetBus(string path)
        {
            if (!_buses.TryGetValue(path, out var bus))
                _buses[path] = bus = new Bus(path);
            return bus;
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
        }

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject)
        {
        }
    }
}
