/*
 * Walks a folder tree ahead of the export, recording each folder's full path in visit order and
 * counting its *.url files. Later per-file calls use that total to turn a running count into a
 * whole percentage. A shared ManualResetEvent is polled between folders; once it is set, the walk
 * throws ImmediateStopException, which unwinds out of the recursion to the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace FavoritesExport
{
    class ImmediateStopException : System.Exception
    {
        public ImmediateStopException()
        {
        }
    }

    class CollectionInfo
    {
        private List<string> mDirectories;
        private int mTotalFileCounts;
        private int mCurrentCount;
        private ManualResetEvent mStopEvent;
        private int mPercent;

        string searchPattern = "*.url";

        public CollectionInfo(ManualResetEvent stopEvent)
        {
            mStopEvent = stopEvent;
            mDirectories = new List<string>();
        }

        public void Collect(string sourceDir)
        {
            RegisterDirectoryInfo(new DirectoryInfo(sourceDir));
        }

        public List<string> Directories
        {
            get { return mDirectories; }
        }

        public FileInfo[] GetFiles(string directory)
        {
            return new DirectoryInfo(directory).GetFiles(searchPattern);
        }


        /// <summary>
        /// Counts one more file and returns true only when the whole percent changes; with 300
        /// files, calls 1 and 2 give 0 and return false, and call 3 gives 1 and returns true.
        /// </summary>
        public bool GetPercentsAfterIncrement(ref int percent)
        {
            mCurrentCount++;
            percent = (mCurrentCount*100)/mTotalFileCounts;
            if (percent == mPercent)
            {
                return false;
            }
            mPercent = percent;
            return true;

        }

        /// <summary>
        /// Depth-first with each parent added before its children, so the root is the first entry
        /// in Directories.
        /// </summary>
        void RegisterDirectoryInfo(DirectoryInfo dir)
        {
            CheckExit();

            mDirectories.Add(dir.FullName);
            mTotalFileCounts += dir.GetFiles(searchPattern).Length;

            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                CheckExit();

                RegisterDirectoryInfo(subdir);
            }
        }

        void CheckExit()
        {
            if (mStopEvent.WaitOne(0, false))
            {
                throw new ImmediateStopException();
            }
        }
    }
}
