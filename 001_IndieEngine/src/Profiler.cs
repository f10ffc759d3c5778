/*
 * Times named code sections per thread, in a hierarchy, and can also track heap growth. Each game
 * thread maps to its own Profiler. start pushes a section on that thread's stack, and end pops it,
 * adds the section's own time without nested sections to a per-name total, and passes its full
 * time up to the enclosing section. nextFrame runs once per frame: it copies the finished totals
 * into a millisecond list, checks that every start was matched, and zeros the totals.
 * CreateProfilers must run first, and start and end do nothing until time profiling is on and
 * nextFrame has created the stopwatch.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Threading;

namespace IndieEngine
{
    public class Profiler
    {
        public const int NumProfilers = 3;
        private static bool timeProfilingEnabled = false;
        private static bool memoryProfilingEnabled = false;

        /// <summary>
        /// One open section: its start in stopwatch ticks, the ticks spent in nested sections so
        /// far, and the numeric ID of its name.
        /// </summary>
        private struct Entry
        {
            public double started;
            public double subEntriesDuration;
            public int identifier;
        }

        public static bool TimeProfilingEnabled
        {
            get { return timeProfilingEnabled; }
            set { timeProfilingEnabled = value; }
        }

        public static bool MemoryProfilingEnabled
        {
            get { return memoryProfilingEnabled; }
            set { memoryProfilingEnabled = value; }
        }

        int newIdentifier;
        /// <summary>
        /// The stack has a fixed size, so at most 30 sections can be open at once on one thread.
        /// </summary>
        Entry[] stack = new Entry[30];
        Dictionary<int, double> results = new Dictionary<int, double>();
        Dictionary<string, int> nameToID = new Dictionary<string, int>();
        Dictionary<int, string> idToName = new Dictionary<int, string>();
        public static Profiler[] profilers = new Profiler[NumProfilers];
        static double frameStartedTime;
        static Stopwatch stopwatch;
        int stackSize;
        static long allocatedMemory;
        static int garbageCollectionsCount;

        List<KeyValuePair<int, double>> resultsList = new List<KeyValuePair<int, double>>();

        public static void CreateProfilers()
        {
            for (int i = 0; i < profilers.Length; i++)
            {
                profilers[i] = new Profiler();
            }
        }

        public static void start(string name)
        {
            if (!timeProfilingEnabled) { return; }
            if (stopwatch == null) { return; }

            Profiler profiler = GetProfiler();

            // The first use of a name assigns the next ID and records the mapping in both
            // directions.
            if (!profiler.nameToID.ContainsKey(name))
            {
                profiler.nameToID.Add(name, profiler.newIdentifier);
                profiler.idToName.Add(profiler.newIdentifier, name);
                profiler.newIdentifier++;
            }

            Entry entry = new Entry();
            entry.identifier = profiler.nameToID[name];
            entry.started = stopwatch.ElapsedTicks;
            profiler.stack[profiler.stackSize] = entry;
            profiler.stackSize++;
        }

        /// <summary>
        /// Picks the calling thread's profiler by comparing it with the game's threads; any other
        /// thread gets null.
        /// </summary>
        private static Profiler GetProfiler()
        {
            Thread thread = Thread.CurrentThread;
            if (thread == IndieGame.Get.GetThread(0))
            {
                return profilers[0];
            }
            if (thread == IndieGame.Get.GetThread(1))
            {
                return profilers[1];
            }
            if (thread == IndieGame.Get.GetThread(2))
            {
                return profilers[2];
            }
            if (thread == IndieGame.Get.GetThread(3))
            {
                return profilers[3];
            }

            return null;
        }

        public static Profiler GetProfiler(int index)
        {
            return profilers[index];
        }

        public static void end(string name)
        {
            if (!timeProfilingEnabled) { return; }
            if (stopwatch == null) { return; }

            Profiler profiler = GetProfiler();
            Entry entry = profiler.stack[profiler.stackSize - 1];

            profiler.stackSize--;

            // Subtracting nested time gives self time, while the parent receives self plus nested
            // time. For example, a parent opens at tick 0 and a child runs from 10 to 40: the
            // child records 30 and the parent's nested total becomes 30, so a parent ending at 100
            // records 70.
            double duration = stopwatch.ElapsedTicks - entry.started - entry.subEntriesDuration;

            if (profiler.stackSize > 0)
            {
                Entry parentEntry = profiler.stack[profiler.stackSize - 1];
                parentEntry.subEntriesDuration += (duration + entry.subEntriesDuration);
                profiler.stack[profiler.stackSize - 1] = parentEntry;
            }

            if (profiler.results.ContainsKey(entry.identifier))
            {
                profiler.results[entry.identifier] += duration;
            }
            else
            {
                profiler.results.Add(entry.identifier, duration);
            }
        }

        public static void nextFrame()
        {
            DebugMemoryAllocation("Profiler.NextFrame.1");

            if (!timeProfilingEnabled) { return; }
            DebugMemoryAllocation("Profiler.NextFrame.2");

            foreach (Profiler profiler in profilers)
            {
                // The list is built before the totals are zeroed, so it holds the frame that just
                // ended, converted from ticks to milliseconds.
                profiler.CreateResultsList();
                if (stopwatch == null)
                {
                    stopwatch = Stopwatch.StartNew();
                    stopwatch.Start();
                }

                DebugMemoryAllocation("Profiler.NextFrame.3");

                if (profiler.stackSize != 0)
                {
                    // An unclosed section would carry over into the next frame, so nextFrame
                    // refuses to continue.
                    throw new Exception("Profiler start/end mismatch");
                }

                foreach (KeyValuePair<int, string> pair in profiler.idToName)
                {
                    profiler.results[pair.Key] = 0;
                }
                profiler.stackSize = 0;

                frameStartedTime = stopwatch.ElapsedTicks;

                DebugMemoryAllocation("Profiler.NextFrame.4");
            }
        }

        public double getTotalTime()
        {
            double totalTimeMilliseconds = 0;
            // The totals are self times, so summing them counts no tick twice; ticks times 1000
            // over Frequency gives milliseconds.
            foreach (double duration in results.Values)
            {
                totalTimeMilliseconds += duration * 1000 / Stopwatch.Frequency;
            }

            return totalTimeMilliseconds;
        }

        public int GetNumResults()
        {
            return resultsList.Count;
        }

        public double GetResultTime(int index)
        {
            return resultsList[index].Value;
        }

        public string GetResultName(int index)
        {
            return idToName[resultsList[index].Key];
        }

        public void SortResultsList()
        {
            resultsList.Sort((pairA, pairB) => pairA.Value > pairB.Value ? -1 : 1);
        }

        private void CreateResultsList()
        {
            resultsList.Clear();
            foreach (var pair in results)
            {
                resultsList.Add(new KeyValuePair<int, double>(pair.Key, pair.Value * 1000 / Stopwatch.Frequency));
            }
        }

        public static long CheckNewMemoryAllocation()
        {
            if (!MemoryProfilingEnabled)
            {
                return 0;
            }
            
            // This is the difference from the previous reading; it can be negative when a
            // collection freed more than was allocated since then.
            long currentlyAllocatedMemory = GC.GetTotalMemory(false);
            long newlyAllocatedMemory = currentlyAllocatedMemory - allocatedMemory;
            allocatedMemory = currentlyAllocatedMemory;

            return newlyAllocatedMemory;
        }

        public static void DebugMemoryAllocation(string name)
        {
            if (MemoryProfilingEnabled)
            {
                long newlyAllocatedMemory = CheckNewMemoryAllocation();
            }
        }
    }
}
