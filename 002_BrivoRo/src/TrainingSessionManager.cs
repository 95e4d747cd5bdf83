/*
 * Keeps a fixed array of training sessions, one slot per cloud index, behind a lazily created
 * shared instance. CreateSession checks the slot and each level agent, stores and starts a new
 * session, then hands it to MonitorSessionEnd, which clears the slot when the session exits. Each
 * checkpoint a session reports is read from disk and written into the agent database. Lookups scan
 * every slot in cloud order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Serialization;
using UnityEngine;

public class TrainingSessionManager
{
    private static TrainingSessionManager _Instance;
    private readonly TrainingSession[] _sessions;

    /// <summary>
    /// Without an earlier Initialize call the instance gets 4 cloud slots; Initialize replaces the
    /// instance, and sessions held by the old one are not stopped here.
    /// </summary>
    public static TrainingSessionManager Instance => _Instance ?? (_Instance = new TrainingSessionManager(4));

    public static void Initialize(int cloudCount) => _Instance = new TrainingSessionManager(cloudCount);

    private TrainingSessionManager(int cloudCount) => _sessions = new TrainingSession[cloudCount];

    public int CloudCount => _sessions.Length;

    public async Task CreateSession(LevelData level, int cloudIndex)
    {
        // A slot can be reused when empty or holding a Stopped session; an index outside the array
        // throws IndexOutOfRangeException.
        if (_sessions[cloudIndex] is { State: not TrainingSession.States.Stopped })
            throw new InvalidOperationException("Cloud already in session.");

        if (AnimoSystem.SystemState != AnimoSystemStates.Complete)
            throw new InvalidOperationException("System Not Started");

        var agentList = new List<AgentData>();
        foreach (var characterObject in level.SavedGrid.Characters)
        {
            var characterId = characterObject.CharacterId;
            if (characterId < 1) continue; // no new agents supported right now.

            // An agent already in a running session on any cloud aborts creation before the slot
            // is touched.
            if (IsAgentTraining(characterId))
                throw new InvalidOperationException("Agent already Training");

            var agent = AnimoSystem.Database.Agents.Get(characterObject.CharacterId);

            if (agent is null)
                throw new ArgumentException("Agents in level not present in database");

            
            agentList.Add(agent);
        }

        // The checkpoint handler is attached before Start, and the slot is filled before Start is
        // awaited; analytics and end monitoring only follow a Start that returns normally.
        var session = new TrainingSession(level, agentList);
        session.OnCheckpointDetected += ProcessCheckpointPath;
        _sessions[cloudIndex] = session;

        await session.Start();

        {
            Analytics.TrainingStarted(cloudIndex);
            // Not awaited: CreateSession returns once the session has started, while the monitor
            // waits for its exit in the background.
            MonitorSessionEnd(session, cloudIndex);
        }
    }

    private async void ProcessCheckpointPath(string path)
    {
        // path is a base name; the .json metadata, .pt and .onnx files share it and are all read
        // before the database update.
        var ptPath = path + ".pt";
        var onnxPath = path + ".onnx";
        var jsonPath = path + ".json";

        var jsonData = await File.ReadAllTextAsync(jsonPath);
        var checkpointData = AnimoSerializer.FromJson<CheckpointData>(jsonData);

        var ptBytes = await File.ReadAllBytesAsync(ptPath);
        var nnBytes = await File.ReadAllBytesAsync(onnxPath);

        var db = AnimoSystem.Database;

        try
        {
            Debug.Log("Read agent model from " + path);
            await db.UpdateAgentModel(checkpointData, ptBytes, nnBytes);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Frees the slot when the session exits, so the cloud can take a new session; a new session
    /// that already took the stopped one's slot stays.
    /// </summary>
    private async void MonitorSessionEnd(TrainingSession session, int index)
    {
        await session.WaitForExit();
        if (_sessions[index] == session)
            _sessions[index] = null;
        {
            // Timestamp is in microseconds since 1970 (UTC), as checkpoint timestamps are.
            var startTime = DateTime.UnixEpoch.AddTicks(session.Timestamp * 10);
            var endTime = DateTime.UtcNow;
            Analytics.TrainingEnded(index, endTime - startTime);
        }
    }

    /// <summary>
    /// Checks if an agent is currently training. 
    /// </summary>
    public bool IsAgentTraining(int? charId)
    {
        // null and 0 both return false; Stopped sessions still in a slot are ignored.
        if ((charId ?? 0) == 0) // new agents cannot train.
            return false;
        
        foreach (var session in _sessions)
        {
            if (session is null or { State: TrainingSession.States.Stopped }) continue;
            foreach (var agent in session.Agents)
                if (agent.Id == charId)
                    return true;
        }
        
        return false;
    }

    /// <summary>
    /// Get a session currently running on a specific cloud
    /// </summary>
    public TrainingSession GetSessionOnCloud(int cloudIndex) => _sessions.Length <= cloudIndex ? null : _sessions[cloudIndex];

    /// <summary>
    /// Get a session by its text identifier
    /// </summary>
    public TrainingSession GetSession(string sessionId) => Array.Find(_sessions, session => session?.Id == sessionId);

    /// <summary>
    /// Kill every single Animo training session.
    /// </summary>
    public static Task KillAll() => Task.WhenAll(Instance._sessions.Where(it => it != null).Select(it => it.Stop()));

    public string GetSessionWithAgent(int? charId)
    {
        if (charId is null) return null;
        // Unlike IsAgentTraining, this also matches Stopped sessions still in a slot, returning
        // the first match in cloud order.
        foreach (var session in _sessions)
        {
            if (session is null) continue;
            foreach (var agent in session.Agents)
                if (agent.Id == charId)
                    return session.Id;
        }

        return null;
    }
}
