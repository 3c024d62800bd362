// Stand-in for the FMOD Studio API and its Unity integration (FMOD, FMOD.Studio, FMODUnity). Not FMOD's code and
// no sound: instances keep their state, update() applies their volumes and moves playing timelines on, a oneshot
// stops at its length, a released instance stays valid and plays on until it stops, then update() frees it, and
// STARTED/STOPPED callbacks reach the registered callback with the instance's pointer. The events' lengths, oneshot
// flags and parameters stand in a small table that the host fills (Bank), as a loaded bank would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_EVENT_NOTFOUND,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
    }
}

namespace FMOD.Studio
{
    using System.Runtime.InteropServices;

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr @event, IntPtr parameters);

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        STARTED = 1 << 0,
        STOPPED = 1 << 1,
        ALL = 0xFFFFFFFF,
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        STARTING,
        STOPPED,
    }

    public enum STOP_MODE
    {
        IMMEDIATE,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMETER_ID
    {
        public uint data1;
    }

    public struct PARAMETER_DESCRIPTION
    {
        public PARAMETER_ID id;
    }

    internal sealed class EventData
    {
        public string path;
        public Guid guid;
        public int lengthMs;
        public bool oneshot;
        public string[] parameters;
    }

    internal sealed class InstanceData
    {
        public EventData description;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public bool paused, released, freed;
        public float volume = 1, finalVolume, positionMs;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public IntPtr userData, handle;
        public EVENT_CALLBACK callback;
        public EVENT_CALLBACK_TYPE mask;
        public readonly Queue<EVENT_CALLBACK_TYPE> pending = new Queue<EVENT_CALLBACK_TYPE>();
    }

    public struct EventDescription
    {
        internal EventData data;

        public RESULT getLength(out int length)
        {
            length = data?.lengthMs ?? 0;
            return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT isOneshot(out bool oneshot)
        {
            oneshot = data?.oneshot ?? false;
            return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            int index = data == null ? -1 : Array.IndexOf(data.parameters, name);
            if (index < 0) return RESULT.ERR_EVENT_NOTFOUND;
            parameter = new PARAMETER_DESCRIPTION { id = new PARAMETER_ID { data1 = (uint)index + 1 } };
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal InstanceData data;

        /// <summary>The instance behind a callback's event pointer; a freed one is an invalid handle.</summary>
        public EventInstance(IntPtr ptr) => data = FMODUnity.Bank.Instances.Find(i => i.handle == ptr);

        private bool Valid => data != null && !data.freed;

        private RESULT Status => Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;

        /// <summary>Applies the change to a live instance; a freed or empty handle is refused.</summary>
        private RESULT Change(Action<InstanceData> change)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            change(data);
            return RESULT.OK;
        }

        public bool isValid() => Valid;

        public RESULT start()
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            data.state = PLAYBACK_STATE.PLAYING;
            data.positionMs = 0;
            data.pending.Enqueue(EVENT_CALLBACK_TYPE.STARTED);
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            if (data.state != PLAYBACK_STATE.STOPPED)
            {
                data.state = PLAYBACK_STATE.STOPPED;
                data.pending.Enqueue(EVENT_CALLBACK_TYPE.STOPPED);
            }
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused) => Change(d => d.paused = paused);

        public RESULT getPaused(out bool paused)
        {
            paused = Valid && data.paused;
            return Status;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = Valid ? data.state : PLAYBACK_STATE.STOPPED;
            return Status;
        }

        public RESULT setVolume(float volume) => Change(d => d.volume = volume);

        public RESULT getVolume(out float volume)
        {
            volume = Valid ? data.volume : 0;
            return Status;
        }

        /// <summary>finalvolume is the volume the last update() applied.</summary>
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            finalvolume = Valid ? data.finalVolume : 0;
            return getVolume(out volume);
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            if (!data.description.parameters.Contains(name)) return RESULT.ERR_EVENT_NOTFOUND;
            data.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            int index = (int)id.data1 - 1;
            if (index < 0 || index >= data.description.parameters.Length) return RESULT.ERR_INVALID_PARAM;
            data.parameters[data.description.parameters[index]] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0;
            return Valid && data.parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT getTimelinePosition(out int position)
        {
            position = Valid ? (int)data.positionMs : 0;
            return Status;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL) =>
            Change(d => (d.callback, d.mask) = (callback, callbackmask));

        public RESULT setUserData(IntPtr userdata) => Change(d => d.userData = userdata);

        public RESULT getUserData(out IntPtr userdata)
        {
            userdata = Valid ? data.userData : IntPtr.Zero;
            return Status;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription { data = data?.description };
            return Status;
        }

        /// <summary>Marks the instance for release: it stays valid and plays on until it stops, then update() frees it.</summary>
        public RESULT release() => Change(d => d.released = true);
    }

    public struct Bus
    {
        internal FMODUnity.Bank.BusData data;

        public RESULT setVolume(float volume)
        {
            if (data == null) return RESULT.ERR_INVALID_HANDLE;
            data.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = data?.volume ?? 0;
            return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            if (data == null) return RESULT.ERR_INVALID_HANDLE;
            data.muted = mute;
            return RESULT.OK;
        }

        public RESULT getMute(out bool mute)
        {
            mute = data?.muted ?? false;
            return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT clearHandle()
        {
            data = null;
            return RESULT.OK;
        }
    }

    /// <summary>The studio system: update() moves every playing instance on by the frame's time.</summary>
    public sealed class StudioSystem
    {
        public RESULT update()
        {
            float elapsedMs = UnityEngine.Time.unscaledDeltaTime * 1000;
            foreach (var instance in FMODUnity.Bank.Instances.ToArray())
            {
                instance.finalVolume = instance.volume;
                if (instance.state == PLAYBACK_STATE.PLAYING && !instance.paused)
                {
                    instance.positionMs += elapsedMs;
                    var length = instance.description.lengthMs;
                    if (instance.description.oneshot && instance.positionMs >= length)
                        new EventInstance { data = instance }.stop(STOP_MODE.IMMEDIATE);
                    else if (length > 0 && instance.positionMs >= length)
                        instance.positionMs %= length;
                }
                while (instance.pending.Count > 0)
                {
                    var type = instance.pending.Dequeue();
                    if (instance.callback != null && (instance.mask & type) != 0) instance.callback(type, instance.handle, IntPtr.Zero);
                }
                if (instance.released && instance.state == PLAYBACK_STATE.STOPPED)
                {
                    instance.freed = true;
                    FMODUnity.Bank.Instances.Remove(instance);
                }
            }
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : Attribute { }

    /// <summary>The host's table of events and buses, as a loaded bank would hold them, and the live instances.</summary>
    public static class Bank
    {
        internal sealed class BusData
        {
            public float volume = 1;
            public bool muted;
        }

        internal static readonly Dictionary<string, EventData> Events = new Dictionary<string, EventData>();
        internal static readonly Dictionary<string, BusData> Buses = new Dictionary<string, BusData>();
        internal static readonly List<InstanceData> Instances = new List<InstanceData>();
        internal static long LastHandle;

        static Bank() => UnityEngine.Host.Resetting += Clear;

        public static void AddEvent(string path, int lengthMs, bool oneshot, params string[] parameters)
        {
            Events[path] = new EventData { path = path, guid = GuidOf(path), lengthMs = lengthMs, oneshot = oneshot, parameters = parameters };
        }

        /// <summary>The live instances of an event, oldest first.</summary>
        public static EventInstance[] InstancesOf(string path) =>
            Instances.Where(i => i.description.path == path).Select(i => new EventInstance { data = i }).ToArray();

        public static void Clear()
        {
            Events.Clear();
            Buses.Clear();
            Instances.Clear();
        }

        internal static Guid GuidOf(string path) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path)));

        internal static EventData Find(Guid guid) =>
            Events.Values.FirstOrDefault(e => e.guid == guid) ?? throw new ArgumentException($"event not found: {guid}");
    }

    public static class RuntimeManager
    {
        public static StudioSystem StudioSystem { get; } = new StudioSystem();

        public static Guid PathToGUID(string path) =>
            Bank.Events.TryGetValue(path ?? "", out var data) ? data.guid : throw new ArgumentException($"event not found: {path}");

        public static EventInstance CreateInstance(Guid guid)
        {
            var instance = new InstanceData { description = Bank.Find(guid), handle = new IntPtr(++Bank.LastHandle) };
            Bank.Instances.Add(instance);
            return new EventInstance { data = instance };
        }

        public static EventDescription GetEventDescription(Guid guid) => new EventDescription { data = Bank.Find(guid) };

        public static EventDescription GetEventDescription(string path) => GetEventDescription(PathToGUID(path));

        public static void PlayOneShot(Guid guid)
        {
            var instance = CreateInstance(guid);
            instance.start();
            instance.release();
        }

        public static void PlayOneShot(string path) => PlayOneShot(PathToGUID(path));

        public static Bus GetBus(string path)
        {
            if (!Bank.Buses.TryGetValue(path, out var bus)) Bank.Buses[path] = bus = new Bank.BusData();
            return new Bus { data = bus };
        }
    }
}
