/*
 * Persists one user's trial-challenge progress as JSON in storage: a set of completed task ids,
 * and a map from task id to whether that task was sent. Both storage keys sit under a per-user
 * "trial" key built from UserId, so an instance only reads and writes that user's data. RemoveAll
 * deletes both keys.
 */
using Sydenor.Backend.Storage;

using System;
using System.Collections.Generic;

using static Sydenor.Backend.Storage.StorageManager;

namespace Sydenor.Backend.TrialChallenge
{
public class TrialChallengeDao : BaseDao
{
public int UserId { get; }

private string TrialUserDirectoryKey => CreateUserKey(UserId, "trial");

private string CompletedTasksDataKey => CreateKey(TrialUserDirectoryKey, "completedTasks");
private string SentTasksDataKey => CreateKey(TrialUserDirectoryKey, "sentTasks");

public TrialChallengeDao(int userId, IStorageManager storageManager = null) : base(storageManager)
{
    UserId = userId;
}

public HashSet<string> LoadCompletedTasks()
{
    var completedTasks = storage.LoadJson<List<string>>(CompletedTasksDataKey);

    // Returns null when nothing is stored, unlike LoadTaskSendingInfo, which falls back to an
    // empty map; duplicate ids in the stored list collapse into one set entry.
    return completedTasks == null ? null : new HashSet<string>(completedTasks);
}

public void Save(HashSet<string> completedTasks)
{
    if (completedTasks == null) {
        throw new ArgumentNullException(nameof(completedTasks));
    }

    storage.SaveJson(CompletedTasksDataKey, completedTasks);
}
 
public Dictionary<string, bool> LoadTaskSendingInfo()
{
    return storage.LoadJson<Dictionary<string, bool>>(SentTasksDataKey)
                  ?? new Dictionary<string, bool>();
}

public void SaveTaskSendingInfo(Dictionary<string, bool> sentTasks)
{
    if (sentTasks == null) {
        throw new ArgumentNullException(nameof(sentTasks));
    }

    storage.SaveJson(SentTasksDataKey, sentTasks);
}

public override void RemoveAll()
{
    storage.Delete(CompletedTasksDataKey);
    storage.Delete(SentTasksDataKey);
}

public void SaveUnsentTask(string id)
{
    UpdateSendingTaskInfo(id, false);
}

public void SaveSentTask(string id)
{
    UpdateSendingTaskInfo(id, true);
}

/// <summary>
/// Reads the whole map, sets or overwrites the entry for id, and writes the whole map back, so
/// SaveUnsentTask followed by SaveSentTask for the same id leaves it true.
/// </summary>
private void UpdateSendingTaskInfo(string id, bool value)
{
    var trialChallengeSentTaskData = LoadTaskSendingInfo();
    trialChallengeSentTaskData[id] = value;
    SaveTaskSendingInfo(trialChallengeSentTaskData);
}
}
}
