// Stand-in for the maker's engine, which is not available: worker threads that run queued tasks.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Maximinus.Threading
{
    public delegate void ThreadTaskDelegate();
    public delegate void TaskFinishedDelegate(int taskId);

    public class ThreadTask
    {
        public readonly ThreadTaskDelegate Task;
        public readonly TaskFinishedDelegate Finished;
        public int Id;

        public ThreadTask(ThreadTaskDelegate task) : this(task, null) { }

        public ThreadTask(ThreadTaskDelegate task, TaskFinishedDelegate finished)
        {
            Task = task;
            Finished = finished;
        }
    }

    /// <summary>
    /// A background System.Threading thread that runs its tasks in the order they were added. The
    /// console's hardware-thread number has no meaning here. With keepWaiting false the thread ends
    /// once its queue is empty after a task.
    /// </summary>
    public class ManagedThread
    {
        private static int nextTaskId;
        private readonly Queue<ThreadTask> tasks = new Queue<ThreadTask>();
        private readonly Thread thread;
        private readonly bool keepWaiting;
        private volatile bool killed;

        public ManagedThread() : this(0, true) { }
        public ManagedThread(int hardwareThread) : this(hardwareThread, true) { }

        public ManagedThread(int hardwareThread, bool keepWaiting)
        {
            this.keepWaiting = keepWaiting;
            thread = new Thread(Run) { IsBackground = true, Name = GetType().Name + " " + hardwareThread };
            thread.Start();
        }

        public int AddTask(ThreadTask task)
        {
            lock (tasks)
            {
                task.Id = Interlocked.Increment(ref nextTaskId);
                tasks.Enqueue(task);
                Monitor.PulseAll(tasks);
            }
            return task.Id;
        }

        /// <summary>
        /// Ends the thread once its current task returns.
        /// </summary>
        public void Kill()
        {
            killed = true;
            lock (tasks)
            {
                Monitor.PulseAll(tasks);
            }
        }

        /// <summary>
        /// Ends the thread now: a task waiting or sleeping is interrupted. Called from the thread's
        /// own task, it ends as soon as that task returns.
        /// </summary>
        public void KillImmediately()
        {
            Kill();
            if (Thread.CurrentThread != thread)
                thread.Interrupt();
        }

        private void Run()
        {
            bool ranOne = false;
            try
            {
                while (!killed)
                {
                    ThreadTask task;
                    lock (tasks)
                    {
                        while (tasks.Count == 0 && !killed)
                        {
                            if (ranOne && !keepWaiting) return;
                            Monitor.Wait(tasks);
                        }
                        if (killed) return;
                        task = tasks.Dequeue();
                    }
                    try
                    {
                        task.Task();
                    }
                    catch (ThreadInterruptedException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        // A failing task is reported and the thread goes on, as on the console.
                        Utils.DebugOut(e.ToString());
                    }
                    ranOne = true;
                    if (task.Finished != null) task.Finished(task.Id);
                }
            }
            catch (ThreadInterruptedException)
            {
                // KillImmediately: the thread simply ends here.
                killed = true;
            }
        }
    }

    /// <summary>
    /// The engine's thread for work done every frame; its task loops by itself, so it runs like any
    /// ManagedThread.
    /// </summary>
    public class ManagedThreadEveryFrame : ManagedThread
    {
        public ManagedThreadEveryFrame(int hardwareThread) : base(hardwareThread, true) { }
    }

    public static class ThreadAffinity
    {
        /// <summary>
        /// The console's hardware threads have no meaning here, so the affinity is left to the system.
        /// </summary>
        public static void SetProcessorAffinity(this Thread thread, int[] hardwareThreads) { }
    }
}
