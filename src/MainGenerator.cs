/*
 * Runs the export on a worker thread and hands its progress and its end back to the UI thread.
 * Start resets the shared stop event and spawns the thread. The worker writes bookmarks.html in
 * the current directory, first collecting all folders with CollectionInfo, then writing each
 * folder's heading and links while reporting percent changes. Stop sets the event, which the
 * worker and CollectionInfo poll between folders and files and turn into ImmediateStopException.
 * Being a Control lets the class use Invoke to raise its events on the thread that owns its
 * handle.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;


namespace FavoritesExport
{
    class MainGenerator : Control
    {
        private Thread mWorkingThread;
        private ManualResetEvent mStopEvent;

        private string mSourceDir = "";
        private HtmlGenerator mHtmlGenerator;


        public MainGenerator() 
        {
            mStopEvent = new ManualResetEvent(false);
        }

        public void Start(string sourceDir)
        {
            if (mWorkingThread != null && mWorkingThread.IsAlive)
                return;
            mSourceDir = sourceDir;
            // Clears a previous Stop, since the event stays set afterwards and would otherwise end
            // the new worker at its first check.
            mStopEvent.Reset();
            
            mWorkingThread = new Thread(GenerateFavoritesThread);
            mWorkingThread.Name = "GenerateFavoritesThread";
            mWorkingThread.Start();
        }

        public void Stop()
        {
            if (mWorkingThread != null && mWorkingThread.IsAlive)
            {
                mStopEvent.Set();

                // The event stays set until the next Start, so a worker that outlives the Join,
                // such as one waiting in Invoke for this thread, still stops.
                mWorkingThread.Join(500);
            }
        }

        #region Events

        /// <summary>
        /// The typed delegates let Invoke pass the value as a single argument to the fire methods.
        /// </summary>
        private delegate void ProgressChangedDelegate(int percent);

        public event EventHandler ProgressChanged;


        private delegate void GenerationFinishedDelegate(string fileName);

        public event EventHandler GenerationFinished;


        private void Fire_GenerationFinishedSafe(string fileName)
        {
            try
            {
                if (InvokeRequired)
                    Invoke(
                        new GenerationFinishedDelegate(Fire_GenerationFinished), new object[] {fileName}
                        );
                else
                    Fire_GenerationFinished(fileName);
            }
            catch (InvalidOperationException)
            {
                // The form was closed while the worker waited in an earlier Invoke, so its handle
                // is gone and there is no one left to report to.
            }
        }

        /// <summary>
        /// Handler exceptions are swallowed here, on the UI thread, so they do not come back
        /// through Invoke into the worker.
        /// </summary>
        private void Fire_GenerationFinished(string fileName)
        {
            try
            {
                if (GenerationFinished != null)
                    GenerationFinished(fileName, new EventArgs());
            }
            catch (Exception)
            {
            }
        }

        private void ShowErrorSafe(string message)
        {
            try
            {
                // Invoke blocks, so the worker waits until the message box on the UI thread is
                // closed.
                Invoke(new MethodInvoker(delegate { MessageBox.Show(message); }));
            }
            catch (InvalidOperationException)
            {
                // As in Fire_GenerationFinishedSafe, a closed form leaves no one to tell.
            }
        }

        private void Fire_ProgressChangedSafe(int percent)
        {
            if (InvokeRequired)
                Invoke(
                    new ProgressChangedDelegate(Fire_ProgressChanged), new object[] {percent}
                    );
            else
                Fire_ProgressChanged(percent);
        }

        private void Fire_ProgressChanged(int percent)
        {
            try
            {
                if (ProgressChanged != null)
                    ProgressChanged(percent, new EventArgs());
            }
            catch (Exception)
            {
            }
        }

        #endregion

        void GenerateFavoritesThread()
        {
            var fileName = "bookmarks.html";

            try
            {
                mHtmlGenerator = new HtmlGenerator(fileName);
                mHtmlGenerator.Start();

                var info = new CollectionInfo(mStopEvent);
                info.Collect(mSourceDir);

                foreach (var dir in info.Directories)
                {
                    CheckExit();

                    GenerateFavoritesForDir(info, dir);
                }
            }
            catch (ImmediateStopException)
            {
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // A folder or shortcut that cannot be read, or a page that cannot be written, ends
                // the export as a stop does, once the reason has been shown.
                ShowErrorSafe(e.Message);
            }
            finally
            {
                // Runs after a finish, a stop or an error alike, so the page is closed and its
                // full path reported; Finish returns early if the file was never created.
                mHtmlGenerator.Finish();
                var file = new FileInfo(fileName);
                Fire_GenerationFinishedSafe(file.FullName);
            }
        }


        void GenerateFavoritesForDir(CollectionInfo info, string dir)
        {
            ExportDirStart(dir);

            // Receives the current percent from GetPercentsAfterIncrement, not a file count.
            var counter = 0;
            foreach (var file in info.GetFiles(dir))
            {
                CheckExit();

                ExportFile(file);

                if (info.GetPercentsAfterIncrement(ref counter))
                    Fire_ProgressChangedSafe(counter);
            }

            ExportDirFinish();
        }

        #region HtmlGenerator

        void ExportDirStart(string dir)
        {
            mHtmlGenerator.ExportDirStart(GetRelativePath(dir));
        }

        void ExportDirFinish()
        {
            mHtmlGenerator.ExportDirFinish();
        }

        private void ExportFile(FileInfo file)
        {
            var linkName = file.Name;
            // Cuts the name at the first ".url", so News.url is shown as News; the search is
            // case-sensitive, so NEWS.URL keeps its full name.
            var i = file.Name.IndexOf(".url");
            if (i >= 0)
            {
                linkName = file.Name.Substring(0, i);
            }
            string url;
            // A shortcut without a readable URL line adds no row but still counts toward progress.
            if (UrlHelper.GetURL(file, out url))
            {
                mHtmlGenerator.ExportUrl(url, linkName);
            }
        }

        #endregion

        string GetRelativePath(string dir)
        {
            // Compared trimmed and case-insensitively: with source C:\Fav, C:\Fav itself is shown
            // as Uncategorized and C:\Fav\News as \News, while a path not containing the source is
            // shown whole.
            if (dir.Trim().ToUpper() == mSourceDir.Trim().ToUpper())
                return "Uncategorized";

            var i = dir.ToUpper().IndexOf(mSourceDir.ToUpper());

            if (i >= 0)
                return dir.Substring(mSourceDir.Length);
            return dir;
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
