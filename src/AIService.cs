/*
 * Registers the built-in behavior task types under fixed names, so a caller can look a name up in
 * BehaviorTaskFactory and get a new task. Initialize fills the table and DeInitialize empties it.
 * Running Initialize twice without DeInitialize in between throws on the first repeated name.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// An empty menu path keeps this component out of Unity's Add Component menu.
/// </summary>
[AddComponentMenu("")]
public class AIService : GameService
{
    /// <summary>
    /// Each method registered here builds a new task per call, so two requests for one name yield
    /// two separate tasks.
    /// </summary>
    public delegate BehaviorTask BehaviorTaskCreationMethod();

    private Dictionary<string, BehaviorTaskCreationMethod> behaviorTaskFactory = new Dictionary<string, BehaviorTaskCreationMethod>();

    public override void Initialize(params object[] parameters)
    {
        Debug.Log("AIService::Initialize()");
        Name = "AIService";

        RegisterBehaviorTask("selector", delegate()
            {
                return new Selector();
            });

        RegisterBehaviorTask("sequence", delegate()
            {
                return new Sequence();
            });

        RegisterBehaviorTask("evalue", delegate()
            {
                return new Evalue();
            });

        RegisterBehaviorTask("detect", delegate()
            {
                return new Detect();
            });

        RegisterBehaviorTask("move", delegate()
            {
                return new Move();
            });

        RegisterBehaviorTask("load", delegate()
            {
                return new Load();
            });

        RegisterBehaviorTask("death", delegate()
            {
                return new Death();
            });

        RegisterBehaviorTask("stop", delegate()
            {
                return new Stop();
            });

        RegisterBehaviorTask("invoke", delegate()
            {
                return new Invoke();
            });

        RegisterBehaviorTask("wait", delegate()
            {
                return new Wait();
            });

        RegisterBehaviorTask("lookat", delegate()
            {
                return new LookAt();
            });

        // Should be called (always)
        base.Initialize();
    }

    public override void DeInitialize()
    {
        behaviorTaskFactory.Clear();

        // Should be called (always)
        base.DeInitialize();
    }

    public void RegisterBehaviorTask(string taskName, BehaviorTaskCreationMethod taskCreationMethod)
    {
        // Dictionary.Add throws ArgumentException for a name already registered, so a name must be
        // unregistered before it can be replaced.
        behaviorTaskFactory.Add(taskName, taskCreationMethod);
    }

    public void UnregisterBehaviorTask(string taskName)
    {
        // Removing a name that is not registered does nothing.
        behaviorTaskFactory.Remove(taskName);
    }

    public Dictionary<string, BehaviorTaskCreationMethod> BehaviorTaskFactory
    {
        // Returns the live table rather than a copy, so changes made through it affect later
        // lookups.
        get { return behaviorTaskFactory; }
    }
}
