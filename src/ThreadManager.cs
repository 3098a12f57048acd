using System;
using System.Collections.Generic;

/// <summary>
/// Carries work from the network threads to the main thread: actions are queued from any thread
/// and run in order when Core's timer calls UpdateMain.
/// </summary>
public class ThreadManager
{
    private static readonly List<Action> executeOnMainThread = new List<Action>();
    private static readonly List<Action> executeCopiedOnMainThread = new List<Action>();
    private static bool actionToExecuteOnMainThread = false;

    /// <summary>Sets an action to be executed on the main thread.</summary>
    public static void QueExecuteOnMainThread(Action _action)
    {
        if (_action == null)
        {
            return;
        }

        lock (executeOnMainThread)
        {
            executeOnMainThread.Add(_action);
            actionToExecuteOnMainThread = true;
        }
    }

    /// <summary>Executes all code meant to run on the main thread. NOTE: Call this ONLY from the main thread.</summary>
    public static void UpdateMain()
    {
        if (actionToExecuteOnMainThread)
        {
            executeCopiedOnMainThread.Clear();
            lock (executeOnMainThread)
            {
                executeCopiedOnMainThread.AddRange(executeOnMainThread);
                executeOnMainThread.Clear();
                actionToExecuteOnMainThread = false;
            }

            // The copy lets queued actions queue new ones without changing the list being run.
            foreach (Action _action in executeCopiedOnMainThread.ToArray())
            {
                _action();
            }
        }
    }
}
