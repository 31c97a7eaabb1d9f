using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class GameTaskManager : Manager<GameTaskManager>
{
    /// <summary>
    /// One unit of background work: an enumerator advanced step by step until it ends, with a delay
    /// before it may start and a time after which it runs to completion regardless of the frame
    /// budget.
    /// </summary>
    private class GameTask
    {
        public float startDelay;
        public float maxTime;
        public float elapsed;
        public bool done;

        private IEnumerator enumerator;

        /// <summary>
        /// minTime is stored as the start delay; the operation is invoked here, so any code before
        /// its first yield runs at construction.
        /// </summary>
        public GameTask(Operation op, float minTime = 0, float maxTime = 1)
        {
            this.startDelay = minTime;
            this.maxTime = maxTime;
            this.enumerator = op().GetEnumerator();
        }

        /// <summary>
        /// Returns true while the operation has more steps; once it returns false the task is
        /// marked done and is dropped on the next sweep.
        /// </summary>
        public bool Step()
        {
            if (enumerator.MoveNext())
            {
                return true;
            }
            else
            {
                done = true;
                return false;
            }
        }
    }

    // Subtasks are IEnumerables that can be yielded across multiple frames
    public delegate IEnumerable Operation();

    public int taskCount;
    public float maxFrameMS = 16;
    public bool executeImmediate;

    private List<GameTask> tasks = new List<GameTask>();
    private List<GameTask> pending = new List<GameTask>();
    private Stopwatch stopwatch;

    /// <summary>
    /// In immediate mode the task runs to completion inside this call; otherwise a second instance
    /// is built and queued, so the operation is invoked twice and its pre-yield code runs both
    /// times.
    /// </summary>
    public static void AddTask(Operation todo, float delay = 0f, float maxTime = 1f)
    {
        GameTask task = new GameTask(todo, delay, maxTime);

        if (Instance.executeImmediate)
        {
            // Run task immediately
            while (task.Step()) ;
        }
        else
        {
            // Otherwise, add it to a queue that will be processed within time limit
            Instance.pending.Add(new GameTask(todo, delay, maxTime));
        }
    }

    public static void Clear()
    {
        Instance.tasks.Clear();
        Instance.pending.Clear();
    }

    void Awake()
    {
        stopwatch = new Stopwatch();
    }

    static int currentFrame;
    static float currentFrameStart;

    /// <summary>
    /// The frame budget stopwatch restarts on the first physics step of each rendered frame, or in
    /// Update on a frame with no physics step.
    /// </summary>
    void FixedUpdate()
    {
        if (currentFrame != Time.frameCount)
        {
            currentFrame = Time.frameCount;
            currentFrameStart = Time.realtimeSinceStartup;
            stopwatch.Reset();
            stopwatch.Start();
        }
    }

    /// <summary>
    /// A new end-of-frame coroutine is started every frame so queued tasks run after rendering.
    /// </summary>
    void Update()
    {
        FixedUpdate();
        StartCoroutine(EndOfFrame());
    }

    IEnumerator EndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        RunTasks();
    }

    public override void Init()
    {
    }

    /// <summary>
    /// Pending tasks are merged first so AddTask calls made during this run wait until the next
    /// frame instead of changing the list being iterated.
    /// </summary>
    void RunTasks()
    {
        tasks.AddRange(pending);
        pending.Clear();

        foreach (GameTask task in tasks)
        {
            // Elapsed is counted in unscaled time, so pausing or slowing time does not stall task
            // deadlines.
            task.elapsed += Time.unscaledDeltaTime;
            // If we're already pending for too long, go even if overruning budget
            if (stopwatch.ElapsedMilliseconds > maxFrameMS)
            {
                if (task.elapsed > task.maxTime)
                {
                    // Keep going until task is done
                    while (task.Step()) ;
                }
            }
            else
            {
                // Within budget, a task waits until its start delay has passed, then steps until
                // it finishes or the budget is spent; a task past maxTime ignores the budget and
                // finishes here.
                if (task.elapsed >= task.startDelay)
                {
                    // Process the task until it's done or too long in this frame
                    while (task.Step())
                    {
                        if (stopwatch.ElapsedMilliseconds > maxFrameMS && task.elapsed < task.maxTime)
                        {
                            // Operation is using too much time in this frame, hold off until next frame
                            break;
                        }
                    }
                }
            }
        }

        // Finished tasks are removed only after the loop, since removing inside foreach would
        // throw.
        tasks.RemoveAll(item => item.done);

        taskCount = tasks.Count;
    }

}
