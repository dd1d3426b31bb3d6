/*
 * Keeps how many levels are unlocked. Load reads the count from the first byte of saved data; Save
 * raises it and writes it as one byte on a background ManagedThread, with a flag keeping to one
 * write at a time.
 */
using System;
using Maximinus;
using Maximinus.Threading;

namespace Boulder
{
    public class Progression
    {
        public static int NumberOfUnlockedLevels = -1;

        #region Save/Write Data 
        private static ManagedThread _thread;
        private static bool saving = false;

        public static void Load()
        {
            Storage.Initialize("save-data");
            try
            {
                int size = 0;
                byte[] savedData = Storage.Load(1, out size);
                // If reading throws, the count stays at -1 and is set to 0 below.
                NumberOfUnlockedLevels = savedData[0];
            }
            catch (Exception)
            {}
            // They don't exist or they're corrupt, set them to defaults
            if (NumberOfUnlockedLevels == -1)
                NumberOfUnlockedLevels = 0;
        }
        
        public static void Save(int newLevelNumberUnlocked)
        {
            // Only raises the count: with 3 unlocked, finishing level 1 asks for 2 and returns,
            // while finishing level 3 sets 4.
            if (newLevelNumberUnlocked + 1 < NumberOfUnlockedLevels)
                return;
            NumberOfUnlockedLevels = newLevelNumberUnlocked + 1;
             if (Trial.IsTrial)
                return;
            // A Save during a running write updates the count in memory without starting another
            // write.
            if (!saving && !Trial.IsTrial)
            {
                saving = true;
                _thread = new ManagedThread();
                _thread.AddTask(new ThreadTask(SaveCallback));
            }
        }

        private static void SaveCallback()
        {
            try
            {
                byte[] storageBuffer = new byte[1];
                storageBuffer[0] = (byte)NumberOfUnlockedLevels;
                Storage.Save(storageBuffer);
            }
            // A failed write goes on to the thread, which reports it; the next unlock saves again.
            finally
            {
                saving = false;
                _thread.Kill();
            }
        }
        #endregion
    }
}
