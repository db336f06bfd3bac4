/*
 * Tracks one open diagram set for the main editor window: which diagram is active, which diagrams
 * have unsaved changes, and where the set lives on disk. Opening goes through CloseMockupSet and
 * then setMockupSetCore. setMockupSetCore seeds the per-diagram dirty table and restarts autosave
 * through resetAutoSave. Saving writes the whole set, clears every dirty flag and may move the
 * autosave file beside a new path. Autosave holds one open stream per set and rewrites it whole on
 * each DispatcherTimer tick, while CheckAutoSave and CheckForNewProjectAutoSaves copy leftover
 * autosave files into a backup folder for recovery. The nested WindowManager hides non-modal
 * windows while any modal dialog is up, and DiagramPreviewCache keeps rendered previews per
 * requested size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.Properties;
using Northwoods.GoXam;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// 應用程式狀態的抽象層，提供切換與存取應用程式狀態。
    /// </summary>
    internal class ApplicationContext : NotifyPropertyChanged
    {
        /// <summary>
        /// Bounds in minutes for the autosave interval; setAutoSaveInterval applies the minimum as
        /// a floor to the user setting.
        /// </summary>
        internal const int AutoSaveTimerMinimumInterval = 1;
        internal const int AutoSaveTimerMaximumInterval = 60;

        /// <summary>
        /// The model shown in this window's diagram is read as the live dirty state of the active
        /// diagram, and its undo history is detached whenever the active diagram changes.
        /// </summary>
        private DiagramWindow mWindow;
        private WindowManager mWindowManager;
        private MockupSet mMockupSet;
        private DiagramInfo mActiveDiagram;
        private string mFileName;
        /// <summary>
        /// Path of the current autosave file and the stream held open on it until resetAutoSave;
        /// both are null when autosave is off or could not start.
        /// </summary>
        private string mAutoSaveFileName;
        private Stream mAutoSaveStream;
        private System.Windows.Threading.DispatcherTimer mAutoSaveTimer;
        /// <summary>
        /// Makes IsMockupSetChanged report true whatever the per-diagram flags say; cleared by
        /// every setFileName call and by a successful save.
        /// </summary>
        private bool mForceIsDirty;
        /// <summary>
        /// Saved-state flag per diagram of the set. The entry of the active diagram is written only
        /// when that diagram is switched away from, so while it is active its live state comes from
        /// the window's model instead.
        /// </summary>
        private Dictionary<DiagramInfo, bool> mIsDirtyTable;
        /// <summary>
        /// Undo histories detached from the editor when a diagram stops being active. They are kept
        /// until RestoreUndoHistory relinks them, or until a save, a removal or a collection reset
        /// discards them.
        /// </summary>
        private Dictionary<DiagramInfo, UnlinkedUndoHistory> mUnlinkedUndoHistories;
        private DiagramPreviewCache mPreviewCache;

        internal ApplicationContext(DiagramWindow window)
        {
            mWindow = window;
            // WindowManager takes the main window as the owner of every dialog and message box it
            // shows.
            mWindowManager = new WindowManager(this, window);
            mIsDirtyTable = new Dictionary<DiagramInfo, bool>();
            mUnlinkedUndoHistories = new Dictionary<DiagramInfo, UnlinkedUndoHistory>();
            mPreviewCache = new DiagramPreviewCache();
        }

        /// <summary>
        /// 取得目前正在編輯的圖表。
        /// </summary>
        public DiagramInfo ActiveDiagram
        {
            get { return mActiveDiagram; }
        }

        /// <summary>
        /// 取得目前正在編輯的圖表簿。
        /// </summary>
        public MockupSet MockupSet
        {
            get { return mMockupSet; }
        }

        /// <summary>
        /// 取得目前編輯中的圖表簿的檔案路徑。
        /// </summary>
        public string MockupSetFileName
        {
            get { return mFileName; }
        }

        /// <summary>
        /// 取得值指出目前編輯中的圖表簿是否尚未儲存。
        /// </summary>
        public bool IsMockupSetChanged
        {
            get
            {
                // Checked in order: the forced flag, then the stored flags of all diagrams, then
                // the live model of the window, which answers for the diagram being edited now.
                // The first true returns at once.
                if (mForceIsDirty)
                {
                    return true;
                }

                foreach (bool dirty in mIsDirtyTable.Values)
                {
                    if (dirty)
                    {
                        return true;
                    }
                }
                return mWindow.diagram.Model.IsModified;
            }
        }

        /// <summary>
        /// 取得自動儲存檔的目錄路徑。各目錄中有一個名為“New”的子目錄，保存<see cref="MockupSetFileName"/>
        /// <b>null</b>時的自動儲存檔。
        /// </summary>
        public static string AutoSaveFolder
        {
            get
            {
                // Per-user folder under local application data; backupAutoSave copies leftover
                // autosave files into this folder itself, not into its subfolders.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bluefield Works\\LannoRex Sketch\\AutoSave");
            }
        }

        /// <summary>
        /// Holds autosave files of sets that have no file path yet;
        /// findNewMockupSetAutoSaveFileName picks a free name in it.
        /// </summary>
        private static string NewProjectAutoSaveFolder
        {
            get { return Path.Combine(AutoSaveFolder, "New"); }
        }

        /// <summary>
        /// 建立圖表預覽圖。
        /// </summary>
        /// <param name="diagram">要提供預覽圖的圖表。</param>
        /// <param name="width">要提供之預覽圖的寬度。</param>
        /// <param name="height">要提供之預覽圖的高度。</param>
        /// <returns>圖表預覽圖。</returns>
        public ImageSource CreatePreview(DiagramInfo diagram, int width, int height)
        {
            // Previews are cached per size. SetActiveDiagram drops the cached previews of the
            // diagram being left, so a later request renders that diagram afresh.
            return mPreviewCache.GetDiagramPreview(diagram, width, height);
        }

        /// <summary>
        /// 取得主視窗。
        /// </summary>
        /// <returns>主視窗。</returns>
        internal DiagramWindow GetMainWindow()
        {
            return mWindow;
        }

        /// <summary>
        /// 強制目前編輯中的圖表簿視為尚未儲存。用於圖表內容雖然未改變，但仍欲假裝已改變的情況。
        /// </summary>
        public void ForceDirty()
        {
            // The notification is raised only on the change from clean to dirty; if the set
            // already counts as changed, the flag is set silently because the reported value stays
            // true.
            if (!IsMockupSetChanged)
            {
                mForceIsDirty = true;
                OnPropertyChanged("IsMockupSetChanged");
            }
            else
            {
                mForceIsDirty = true;
            }
        }

        /// <summary>
        /// Makes the open set count as unchanged, so closing it does not ask to save.
        /// </summary>
        public void DiscardChanges()
        {
            mForceIsDirty = false;
            foreach (DiagramInfo diagram in new List<DiagramInfo>(mIsDirtyTable.Keys))
            {
                mIsDirtyTable[diagram] = false;
            }
            mWindow.diagram.Model.IsModified = false;
        }

        /// <summary>
        /// 要求更新圖表資訊。
        /// </summary>
        public void RequestDiagramUpdate()
        {
            // Lets subscribers push pending editor state into the diagram model; CloseMockupSet
            // raises this before MockupSetClosing.
            OnDiagramUpdateRequested(EventArgs.Empty);
        }

        /// <summary>
        /// 切換目前編輯的圖表。
        /// </summary>
        /// <param name="diagram">要設為目前編輯的圖表。</param>
        /// <exception cref="System.ArgumentException"><paramref name="diagram"/> 引數指定的物件
        /// 不存在於 <see cref="MockupSet"/> 屬性取得的圖表簿中。</exception>
        public void SetActiveDiagram(DiagramInfo diagram)
        {
            // A null diagram is allowed and leaves no diagram active. Any other value must belong
            // to the open set, and with no set open every non-null value is rejected.
            if (diagram != null)
            {
                if (mMockupSet == null || (!mMockupSet.Diagrams.Contains(diagram)))
                    throw new ArgumentException("diagram");
            }
            if (!object.ReferenceEquals(mActiveDiagram, diagram))
            {
                // The aggregate flag is read before the switch and compared after it, so
                // IsMockupSetChanged is announced only when the switch really changes its value.
                bool hasChange = IsMockupSetChanged;

                if (mActiveDiagram != null)
                {
                    // Snapshot of the outgoing diagram: its live modified flag goes into the
                    // table, its undo history is detached for later relinking, and its cached
                    // previews are dropped because its content may have changed while it was
                    // edited.
                    mIsDirtyTable[mActiveDiagram] = mWindow.diagram.Model.IsModified;
                    mUnlinkedUndoHistories[mActiveDiagram] = UndoHelper.CreateUnlinkedUndoHistory(mWindow.diagram);
                    mPreviewCache.Remove(mActiveDiagram);
                }
                mActiveDiagram = diagram;
                OnPropertyChanged("ActiveDiagram");

                if ((IsMockupSetChanged != hasChange))
                {
                    OnPropertyChanged("IsMockupSetChanged");
                }
            }
        }

        /// <summary>
        /// 關閉目前正在編輯的圖表簿。
        /// </summary>
        /// <returns>若已關閉圖表簿，則為<b>true</b>；若使用者撤銷關閉，則為<b>false</b>。</returns>
        /// <remarks>
        /// <b>CloseMockupSet</b> 會先叫用<see cref="MockupSetClosing"/> 事件以測試是否允許關閉。
        /// 再者，<b>CloseMockupSet</b> 會使著<see cref="ActiveDiagram"/> 變為<b>null</b>，再叫
        /// 用 <see cref="MockupSetClosed"/> 事件。
        /// </remarks>
        public bool CloseMockupSet()
        {
            // With no set open there is nothing to confirm, so the close counts as done.
            if (mMockupSet == null)
            {
                return true;
            }

            // The update request goes first, so state pushed into the model by its handlers is
            // already in place when MockupSetClosing handlers decide whether to cancel.
            RequestDiagramUpdate();
            CancelEventArgs cevent = new CancelEventArgs(false);
            OnMockupSetClosing(cevent);

            // A cancelled close leaves the set, the file name and the autosave untouched.
            if (cevent.Cancel)
            {
                return false;
            }
            else
            {
                // Passing null clears the set and the file name and runs resetAutoSave, which
                // closes and deletes the current autosave file; no new one starts because no set
                // remains.
                setMockupSetCore(null, null);
                OnMockupSetClosed(EventArgs.Empty);
                OnPropertyChanged("MockupSetFileName");
                return true;
            }
        }

        /// <summary>
        /// 關閉目前正在編輯的圖表簿，並關閉應用程式。
        /// </summary>
        public void Exit()
        {
            // The window is closed only when the set was closed; a cancelled close keeps the
            // application running.
            if (CloseMockupSet())
            {
                mWindow.Close();
            }
        }

        /// <summary>
        /// 還原舊版的 UndoHistory。
        /// </summary>
        public void RestoreUndoHistory()
        {
            UnlinkedUndoHistory unlinkedUndoHistory;
            // Only the active diagram's stored history is relinked, and its entry is removed so
            // the same history is never relinked twice. This pairs with SetActiveDiagram, which
            // detaches the history of each diagram it leaves.
            if (mActiveDiagram != null && mUnlinkedUndoHistories.TryGetValue(mActiveDiagram, out unlinkedUndoHistory))
            {
                UndoHelper.RelinkUndoHistory(mWindow.diagram, unlinkedUndoHistory);
                mUnlinkedUndoHistories.Remove(mActiveDiagram);
            }
        }

        /// <summary>
        /// 從指定的路徑開啟一個圖表簿檔案。若開啟成功，此物件會取得已檔案中已在記憶體
        /// 中還原的物件樹做為圖表簿。
        /// </summary>
        /// <param name="path">要開啟之圖表簿的檔案路徑。</param>
        /// <param name="openWithoutLink">若此值是<b>true</b>，則開啟後的圖表簿不保留
        /// <paramref name="path"/> 做為其檔案路徑。
        /// </param>
        /// <param name="error">呼叫後若沒有錯誤發生，此值會是<b>null</b>；若有錯誤發生，
        /// 则會傳回描述錯誤的例外物件。
        /// </param>
        /// <returns>若成功，則為<b>true</b>；若失敗，則為<b>false</b>。</returns>
        public bool TryOpenMockupSetFile(string path, bool openWithoutLink, out Exception error)
        {
            // When LicenseUtility.CanOperate is false the call fails at once with an
            // InvalidOperationException in error, and the current set stays open.
            if (!LicenseUtility.CanOperate)
            {
                error = new InvalidOperationException(Properties.Resources.License_TrialExpired);
                return false;
            }

            error = null;

            // The current set is closed before the file is read. If the user cancels, false is
            // returned with error still null; if reading fails later, no set is left open.
            if (mMockupSet != null && (!CloseMockupSet()))
            {
                return false;
            }

            // The previous override cursor is saved here and restored in the outer finally on
            // every path, including the early failure return.
            Cursor prevOverrideCursor = Mouse.OverrideCursor;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                string fileName = null;
                MockupSet newMockupSet = null;
                try
                {
                    fileName = path;
                    // The file is opened read-only, and both the stream and the reader are
                    // disposed before the new set is installed.
                    using (Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
                    {
                        using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream))
                        {
                            var deserializer = new Ralbevio.LannoRex.Sketch.ObjectModel.Serialization.DnaXmlDeserializer(reader);
                            // Only a document whose root item has the mockup-set name is accepted;
                            // any other root is reported through error as an invalid file.
                            if (deserializer.RootItemName == "Ralbevio.MockupSet")
                            {
                                newMockupSet = new MockupSet();
                                deserializer.ReadItem(newMockupSet);
                            }
                            else
                            {
                                throw new InvalidOperationException(Resources.InvalidOperationException_InvalidMockupFile);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions that signal a broken process are rethrown. Every other failure,
                    // such as a missing file or malformed XML, becomes the error result with
                    // false.
                    if (
                        ex is OutOfMemoryException ||
                        ex is StackOverflowException ||
                        ex is System.Threading.ThreadAbortException
                    )
                    {
                        throw;
                    }

                    error = ex;
                    return false;
                }
                // With openWithoutLink the set is loaded without a file name, so it behaves as a
                // new set: its autosave goes to the New folder and the next save needs a path.
                setMockupSetCore(newMockupSet, (openWithoutLink) ? null : fileName);
                OnMockupSetOpened(EventArgs.Empty);
                OnPropertyChanged("MockupSetFileName");
                // MockupSetOpened fires only after the set, the file name and the autosave are in
                // place, so handlers see the new state.
                return true;
            }
            finally
            {
                Mouse.OverrideCursor = prevOverrideCursor;
            }
        }

        /// <summary>
        /// 將指定的圖表簿指定為目前編輯的圖表簿。
        /// </summary>
        /// <param name="mockupSet">要設為目前編輯的圖表簿。</param>
        /// <returns>如果關閉前一個圖表簿，則為<b>true</b>；否則為<b>false</b>。</returns>
        public bool OpenMockupSet(MockupSet mockupSet)
        {
            // Returns false only when the user cancels closing the current set. The new set has no
            // file name, so its autosave starts in the New folder.
            if (mMockupSet != null && (!CloseMockupSet()))
            {
                return false;
            }
            setMockupSetCore(mockupSet, null);
            OnMockupSetOpened(EventArgs.Empty);
            OnPropertyChanged("MockupSetFileName");
            return true;
        }

        /// <summary>
        /// 將目前的圖表簿以指定的新檔名儲存。
        /// </summary>
        /// <param name="path">要儲存圖表簿的檔案路徑。</param>
        /// <param name="error">呼叫後若沒有錯誤發生，此值會是<b>null</b>；若有錯誤發生，
        /// 则會傳回描述錯誤的例外物件。
        /// </param>
        /// <returns>若成功，則為<b>true</b>；若失敗，則為<b>false</b>。</returns>
        /// <remarks>
        /// 目前編輯的圖表簿若是以此方法儲存，則已無未儲存的改變，作業完成後各圖表的修改狀態
        /// 都會被設為無；但若指定新檔案失敗，則該圖表簿依然被視為尚未儲存。
        /// </remarks>
        public bool TrySaveMockupSet(string path, out Exception error)
        {
            // With no set open the call fails with error left null.
            error = null;
            if (mMockupSet == null)
            {
                return false;
            }
            // MockupSetSaving is raised before the file is opened, so its handlers run even when
            // the save then fails.
            OnMockupSetSaving(EventArgs.Empty);

            Cursor prevOverrideCursor = Mouse.OverrideCursor;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                Stream fileStream = null;
                string fileName = null;

                try
                {
                    // FileMode.Create truncates an existing file. Opening is done first and on its
                    // own, so a failure to open reports an error and leaves the dirty state as it
                    // was.
                    fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception ex)
                {
                    if (
                        ex is OutOfMemoryException ||
                        ex is StackOverflowException ||
                        ex is System.Threading.ThreadAbortException
                    )
                    {
                        throw;
                    }

                    error = ex;
                    return false;
                }

                // Exceptions from serialization are not caught here. The finally still closes the
                // stream, and the dirty flags stay set because they are cleared only after the
                // write completes.
                try
                {
                    fileName = path;
                    // By default XmlWriter does not close the stream it wraps, which is why the
                    // finally below closes fileStream itself.
                    using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(fileStream))
                    {
                        var serializer = new Ralbevio.LannoRex.Sketch.ObjectModel.Serialization.DnaXmlSerializer(writer, Guid.Empty);
                        serializer.WriteItem("Ralbevio.MockupSet", mMockupSet);
                    }

                    // After a full write every diagram counts as saved: each gets a false flag,
                    // detached undo histories are dropped, and the live model flag and the forced
                    // flag are cleared.
                    bool prevIsChanged = IsMockupSetChanged;
                    mIsDirtyTable.Clear();
                    foreach (DiagramInfo diagram in mMockupSet.Diagrams)
                    {
                        mIsDirtyTable.Add(diagram, false);
                    }
                    mUnlinkedUndoHistories.Clear();
                    mWindow.diagram.Model.IsModified = false;
                    mForceIsDirty = false;

                    if ((IsMockupSetChanged != prevIsChanged))
                    {
                        OnPropertyChanged("IsMockupSetChanged");
                    }
                }
                finally
                {
                    if (fileStream != null)
                        fileStream.Close();
                }

                // A save to a new path links the set to that path and restarts autosave beside the
                // new file, deleting the previous autosave file. A save to the same path keeps the
                // current autosave stream.
                if (fileName != mFileName)
                {
                    setFileName(fileName);
                    resetAutoSave();
                }

                // MockupSetSaved fires only after a full write and after the file name and the
                // autosave were updated.
                OnMockupSetSaved(EventArgs.Empty);
                return true;
            }
            finally
            {
                Mouse.OverrideCursor = prevOverrideCursor;
            }
        }

        /// <summary>
        /// 取得（類似 <see cref="MockupSetFileName"/>但不相同的）使用者可見的檔名，供
        /// 選單/功能區/標題列用。
        /// </summary>
        /// <returns>圖表簿檔名（就算未儲存過亦然），未副檔名。</returns>
        public string GetUserVisibleMockupSetName()
        {
            // Default is null, so an unsaved set, or a path whose base name is empty, falls back
            // to the resource default name. Example: C:\Docs\Plan.smp gives Plan.
            const string Default = default(string);
            if (mFileName != Default)
            {
                string fileName = Path.GetFileNameWithoutExtension(mFileName);
                if (!string.IsNullOrEmpty(fileName))
                {
                    return fileName;
                }
            }
            return Resources.Diagram_DefaultFileName;
        }

        /// <summary>
        /// 檢查上一次開啟此檔時是否留下自動儲存檔，若有則將其備份。
        /// </summary>
        /// <param name="mockupSetFilePath">要開啟的檔案路徑。</param>
        /// <returns>若應開啟自動儲存檔，則為其備份檔的路徑；否則為<b>null</b>。</returns>
        public string CheckAutoSave(string mockupSetFilePath)
        {
            // The autosave file sits beside the set file under the name getAutoSaveFileName
            // derives from it.
            string autoSaveFileName = getAutoSaveFileName(mockupSetFilePath);

            // Asking about the path already open in this context returns null, because that
            // autosave file is this session's own live stream.
            if (MockupSetFileName != default(string) && string.Compare(Path.GetFullPath(mockupSetFilePath), Path.GetFullPath(MockupSetFileName), StringComparison.OrdinalIgnoreCase) == 0)
            {
                return null;
            }

            Exception ex;
            // A backup is made only when both the autosave file and the set file exist, and the
            // autosave file can be opened exclusively; that open fails while another handle still
            // holds the file.
            if (File.Exists(autoSaveFileName) && File.Exists(mockupSetFilePath) && CanOpenFile(autoSaveFileName, out ex))
            {
                // The autosave file itself is left in place; initializeAutoSave deletes it when
                // the set is opened. If the copy fails, backupAutoSave returns the autosave path
                // itself.
                string backupFileName = backupAutoSave(autoSaveFileName);
                // 不詢問使用者是否要開啟自動儲存檔，直接開啟自動儲存檔的備份
                return backupFileName;
            }

            return null;
        }

        /// <summary>
        /// Tests for exclusive read/write access by opening and at once closing the file with
        /// FileShare.None, so any other open handle, such as a running session's autosave stream,
        /// makes it fail. Fatal exceptions are rethrown; other failures return false with the
        /// exception in error.
        /// </summary>
        internal static bool CanOpenFile(string fileName, out Exception error)
        {
            try
            {
                using (File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                if (
                    ex is OutOfMemoryException ||
                    ex is StackOverflowException ||
                    ex is System.Threading.ThreadAbortException
                )
                {
                    throw;
                }

                error = ex;
                return false;
            }
        }

        /// <summary>
        /// 檢查新圖表簿是否有留下自動儲存檔，並將那些檔案歸檔。
        /// </summary>
        /// <returns>指出應詢問使用者是否開啟之圖表簿的路徑的集合。</returns>
        public static string[] CheckForNewProjectAutoSaves()
        {
            // A folder that is missing, unreadable or invalid is treated as holding no files, and
            // the result is then an empty array.
            string autoSaveFolder = NewProjectAutoSaveFolder;
            string[] autoSaveFiles = default(string[]);
            try
            {
                // Directory.GetFiles lists only this folder's top level, so backups stored in the
                // parent AutoSaveFolder are not returned again.
                autoSaveFiles = Directory.GetFiles(autoSaveFolder);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (ArgumentException)
            {
            }

            if (autoSaveFiles != default(string[]))
            {
                List<string> result = new List<string>(autoSaveFiles.Length);
                for (int i = 0; i < autoSaveFiles.Length; i++)
                {
                    Exception ex;
                    // Files still held open, such as the autosave stream of another running
                    // session, fail this test and are skipped.
                    if (CanOpenFile(autoSaveFiles[i], out ex))
                    {
                        string backupFileName = backupAutoSave(autoSaveFiles[i]);
                        // A returned path that differs from the input means the copy succeeded, so
                        // the original is deleted and the backup offered; otherwise the original
                        // path itself is offered. Delete failures are swallowed, which can leave
                        // the original in place.
                        if (backupFileName != autoSaveFiles[i])
                        {
                            try
                            {
                                File.Delete(autoSaveFiles[i]);
                            }
                            catch (IOException)
                            {
                            }
                            catch (UnauthorizedAccessException)
                            {
                            }
                            catch (NotSupportedException)
                            {
                            }
                            catch (ArgumentException)
                            {
                            }
                            result.Add(backupFileName);
                        }
                        else
                        {
                            result.Add(autoSaveFiles[i]);
                        }
                    }
                }
                return result.ToArray();
            }
            return new string[0];
        }

        /// <summary>
        /// Copies an autosave file into AutoSaveFolder and returns the copy's path. When the folder
        /// cannot be created or the copy fails, autoSavePath is returned unchanged, so callers can
        /// tell the outcome by comparing paths.
        /// </summary>
        private static string backupAutoSave(string autoSavePath)
        {
            string autoSaveFolder = AutoSaveFolder;
            if (!Directory.Exists(autoSaveFolder))
            {
                try
                {
                    Directory.CreateDirectory(autoSaveFolder);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (NotSupportedException)
                {
                }
            }

            if (Directory.Exists(autoSaveFolder))
            {
                // Arguments 0, 1 and 2 of the resource format are the base name,
                // DateTimeOffset.Now and the extension with its dot.
                string fileName = string.Format(CultureInfo.CurrentCulture,
                    Properties.Resources.Diagram_AutoSaveBackupFileNameFormat,
                    Path.GetFileNameWithoutExtension(autoSavePath),
                    DateTimeOffset.Now,
                    Path.GetExtension(autoSavePath));

                // The formatted time can contain characters that file names do not allow, so each
                // invalid character is replaced with a hyphen.
                foreach (char illegalChar in Path.GetInvalidFileNameChars())
                {
                    fileName = fileName.Replace(illegalChar, '-');
                }

                try
                {
                    string newPath = Path.Combine(autoSaveFolder, fileName);
                    // File.Copy without overwrite throws when the name already exists; that lands
                    // in the catch below, which returns the original path.
                    File.Copy(autoSavePath, newPath);
                    try
                    {
                        // Only the read-only bit is cleared; other attributes of the source, such
                        // as hidden, stay on the copy. A failure to clear it is swallowed and the
                        // copy's path is still returned.
                        File.SetAttributes(newPath, File.GetAttributes(newPath) & ~(FileAttributes.ReadOnly));
                    }
                    catch (UnauthorizedAccessException) { }
                    catch (ArgumentException) { }
                    catch (IOException) { }
                    catch (NotSupportedException) { }

                    return newPath;
                }
                catch (UnauthorizedAccessException) { }
                catch (ArgumentException) { }
                catch (IOException) { }
                catch (NotSupportedException) { }
            }
            return autoSavePath;
        }

        /// <summary>
        /// Swaps the open set: moves the Diagrams change handler from the old set to the new one,
        /// seeds a false dirty flag for each new diagram, and makes the first diagram active, or
        /// none for an empty or null set. The file name and autosave are reset on every call, even
        /// when the same set is passed again.
        /// </summary>
        private void setMockupSetCore(MockupSet mockupSet, string fileName)
        {
            var origMockupSet = mMockupSet;
            if (mockupSet != origMockupSet)
            {
                var prevActiceDiagram = mActiveDiagram;
                if (origMockupSet != null)
                {
                    mMockupSet.Diagrams.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(mMockupSet_Diagrams_CollectionChanged);
                    // The closed set's pages no longer count toward IsMockupSetChanged.
                    mIsDirtyTable.Clear();
                }
                mMockupSet = mockupSet;
                if (mMockupSet != null)
                {
                    mMockupSet.Diagrams.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(mMockupSet_Diagrams_CollectionChanged);
                    foreach (DiagramInfo diagram in mMockupSet.Diagrams)
                    {
                        mIsDirtyTable.Add(diagram, false);
                    }
                    if (mMockupSet.Diagrams.Count > 0)
                    {
                        mActiveDiagram = mMockupSet.Diagrams[0];
                    }
                    else
                    {
                        mActiveDiagram = null;
                    }
                }
                else
                {
                    mActiveDiagram = null;
                }

                OnPropertyChanged("MockupSet");
                // MockupSet is announced whenever the set differs, but ActiveDiagram only when the
                // active reference actually changed.
                if (!object.ReferenceEquals(mActiveDiagram, prevActiceDiagram))
                {
                    OnPropertyChanged("ActiveDiagram");
                }
            }

            setFileName(fileName);
            resetAutoSave();
        }

        /// <summary>
        /// Keeps the per-diagram tables in step with the set's Diagrams collection and announces
        /// IsMockupSetChanged when the aggregate flips. Removed diagrams lose their flag, undo
        /// history and previews. Added and replacing diagrams are marked dirty because they have
        /// not been saved as part of the set. A Move falls through with no change, since the tables
        /// are keyed by diagram.
        /// </summary>
        void mMockupSet_Diagrams_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            bool isChanged = IsMockupSetChanged;
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (DiagramInfo oldDiagram in e.OldItems)
                    {
                        mIsDirtyTable.Remove(oldDiagram);
                        mUnlinkedUndoHistories.Remove(oldDiagram);
                        mPreviewCache.Remove(oldDiagram);
                    }
                    // A removed page leaves no entry to mark, so the set itself counts as changed.
                    mForceIsDirty = true;
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (DiagramInfo oldDiagram in e.OldItems)
                    {
                        mIsDirtyTable.Remove(oldDiagram);
                        mUnlinkedUndoHistories.Remove(oldDiagram);
                        mPreviewCache.Remove(oldDiagram);
                    }
                    foreach (DiagramInfo newDiagram in e.NewItems)
                    {
                        mIsDirtyTable.Add(newDiagram, true);
                    }
                    break;
                // Reset carries no item list, so the tables are rebuilt from the current Diagrams.
                // A diagram already in the table gets false, an unknown one gets true, and only
                // histories of diagrams still present are kept. Example: tables holding A and B
                // with the collection now A and C give A false, C true, and B dropped.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    mPreviewCache.Clear();

                    Dictionary<DiagramInfo, bool> newIsDirtyTable = new Dictionary<DiagramInfo, bool>();
                    Dictionary<DiagramInfo, UnlinkedUndoHistory> newUnlinkedUndoHistories = new Dictionary<DiagramInfo, UnlinkedUndoHistory>();
                    foreach (DiagramInfo diagram in mMockupSet.Diagrams)
                    {
                        if (!mIsDirtyTable.ContainsKey(diagram))
                        {
                            newIsDirtyTable.Add(diagram, true);
                        }
                        else
                        {
                            newIsDirtyTable.Add(diagram, false);
                        }
                        UnlinkedUndoHistory unlinkedUndoHistory;
                        if (mUnlinkedUndoHistories.TryGetValue(diagram, out unlinkedUndoHistory))
                        {
                            newUnlinkedUndoHistories.Add(diagram, unlinkedUndoHistory);
                        }
                    }
                    mIsDirtyTable = newIsDirtyTable;
                    mUnlinkedUndoHistories = newUnlinkedUndoHistories;
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (DiagramInfo newDiagram in e.NewItems)
                    {
                        mIsDirtyTable.Add(newDiagram, true);
                    }
                    break;
            }
            if (IsMockupSetChanged != isChanged)
            {
                OnPropertyChanged("IsMockupSetChanged");
            }
        }

        /// <summary>
        /// Always clears the forced dirty flag, even when the name is unchanged; the notifications
        /// below are raised only when the name differs.
        /// </summary>
        private void setFileName(string newFileName)
        {
            mForceIsDirty = false;
            if (newFileName != mFileName)
            {
                bool hasChange = IsMockupSetChanged;
                string origFileName = MockupSetFileName;

                this.mFileName = newFileName;

                if ((IsMockupSetChanged != hasChange))
                {
                    OnPropertyChanged("IsMockupSetChanged");
                }
                if (MockupSetFileName != origFileName)
                {
                    OnPropertyChanged("MockupSetFileName");
                }
            }
        }

        /// <summary>
        /// Tears down the current autosave by closing its stream, deleting its file and detaching
        /// the timer. It then starts a new one when a set is open: a fresh file in the New folder
        /// for a set without a name, or a file beside the saved set otherwise.
        /// </summary>
        private void resetAutoSave()
        {
            if (mAutoSaveStream != null)
            {
                mAutoSaveStream.Close();
                try
                {
                    File.Delete(mAutoSaveFileName);
                }
                catch (ArgumentException) { }
                catch (IOException) { }
                catch (NotSupportedException) { }
                catch (UnauthorizedAccessException) { }

                mAutoSaveStream = null;
                mAutoSaveFileName = default(string);

                // A timer exists only when a stream was opened, so it is released inside this
                // branch; its Tick handler is removed before the reference is dropped.
                if (mAutoSaveTimer != default(System.Windows.Threading.DispatcherTimer))
                {
                    mAutoSaveTimer.Tick -= new EventHandler(autoSaveTimerCallback);
                    mAutoSaveTimer = default(System.Windows.Threading.DispatcherTimer);
                }
            }

            if (mMockupSet != default(MockupSet))
            {
                if (mFileName == default(string))
                {
                    initializeAutoSave(findNewMockupSetAutoSaveFileName(), true);
                }
                else
                {
                    initializeAutoSave(this.mFileName, false);
                }
            }
        }

        /// <summary>
        /// Picks the first free name in the New folder, trying the default base name first and then
        /// the numbered format from 2 upward. Example: if the default file exists and the name for
        /// 2 exists too, the name for 3 is tried next, and the first missing one is used.
        /// </summary>
        private static string findNewMockupSetAutoSaveFileName()
        {
            const string FileExtension = ".smp";
            string newFolder = NewProjectAutoSaveFolder;
            string nextNewFileBaseName = Resources.Diagram_NewDiagramAutoSaveDefaultFileName;
            string newPath = Path.Combine(newFolder, nextNewFileBaseName + FileExtension);
            if (File.Exists(newPath))
            {
                nextNewFileBaseName = Resources.Diagram_NewDiagramAutoSaveFileNameFormat;
                for (int i = 2; ; i++)
                {
                    newPath = Path.Combine(newFolder, string.Format(CultureInfo.CurrentCulture, nextNewFileBaseName, i) + FileExtension);
                    if (!File.Exists(newPath))
                    {
                        break;
                    }
                }
            }

            if (!Directory.Exists(newFolder))
            {
                Directory.CreateDirectory(newFolder);
            }
            // Creating and closing an empty file reserves the name, so the next new set, in this
            // session or another, gets the next number.
            File.Create(newPath).Close();

            return newPath;
        }

        /// <summary>
        /// For a saved set, derives the sibling autosave path, replaces any old file there with a
        /// fresh hidden one and copies the saved set into it. For a new set, it uses the reserved
        /// path and writes the current set at once. The stream is then held open, and a timer
        /// starts only if the stream opened.
        /// </summary>
        private void initializeAutoSave(string fileName, bool isNewDiagram)
        {
            string autoSaveFileName = null;
            try
            {
                if (isNewDiagram)
                {
                    autoSaveFileName = fileName; // fileName 是 findNewMockupSetAutoSaveFileName 傳回的路徑，已含唯一性
                }
                else
                {
                    autoSaveFileName = getAutoSaveFileName(fileName);
                }

                try
                {
                    // Any file already at the path is deleted, even when autosave is disabled;
                    // CheckAutoSave backs such a leftover up without deleting it.
                    if (File.Exists(autoSaveFileName))
                    {
                        File.Delete(autoSaveFileName);
                    }
                    if (Settings.Default.Behavior_EnableAutoSave)
                    {
                        File.Create(autoSaveFileName).Close();
                        // The hidden attribute keeps the sibling autosave file out of normal
                        // folder listings next to the set.
                        File.SetAttributes(autoSaveFileName, File.GetAttributes(autoSaveFileName) | FileAttributes.Hidden);
                    }
                }
                catch (NotSupportedException) { }
                catch (UnauthorizedAccessException) { }
                catch (ArgumentException) { }
                catch (IOException) { }

                // Failures in the block above are swallowed, but the steps below are covered only
                // by the outer catch, which undoes everything and leaves autosave off.
                if (Settings.Default.Behavior_EnableAutoSave)
                {
                    this.mAutoSaveFileName = autoSaveFileName;
                    if (!isNewDiagram)
                    {
                        // The read-only and hidden bits are cleared first because File.Copy fails
                        // to overwrite a read-only or hidden target; the copy then starts the
                        // autosave as an exact copy of the saved file, hidden again after it.
                        File.SetAttributes(autoSaveFileName, File.GetAttributes(autoSaveFileName) & ~(FileAttributes.ReadOnly | FileAttributes.Hidden));
                        File.Copy(mFileName, mAutoSaveFileName, true);
                        File.SetAttributes(autoSaveFileName, File.GetAttributes(autoSaveFileName) | FileAttributes.Hidden);
                    }
                    // The stream stays open until resetAutoSave. While it is open, CanOpenFile's
                    // exclusive open fails on this file, so recovery checks skip it.
                    mAutoSaveStream = File.Open(mAutoSaveFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Write);
                    if (isNewDiagram)
                    {
                        // A new set has no saved copy to start from, so its content is written to
                        // the file immediately.
                        autoSave();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while starting autosave closes the stream, deletes the file and
                // clears the name, so the set runs without autosave; only fatal exceptions escape.
                if (
                    ex is OutOfMemoryException ||
                    ex is StackOverflowException ||
                    ex is System.Threading.ThreadAbortException
                )
                {
                    throw;
                }

                if (mAutoSaveStream != default(Stream))
                {
                    mAutoSaveStream.Close();
                    mAutoSaveStream = null;
                }
                if (!string.IsNullOrEmpty(autoSaveFileName))
                {
                    try
                    {
                        File.Delete(autoSaveFileName);
                    }
                    catch (ArgumentException) { }
                    catch (IOException) { }
                    catch (NotSupportedException) { }
                    catch (UnauthorizedAccessException) { }
                }
                mAutoSaveFileName = default(string);
            }

            // The timer is created only with an open stream, so a disabled setting or a failed
            // start leaves no timer running.
            if (mAutoSaveStream != default(Stream))
            {
                mAutoSaveTimer = new System.Windows.Threading.DispatcherTimer();
                setAutoSaveInterval();
                mAutoSaveTimer.Tick += new EventHandler(autoSaveTimerCallback);
                mAutoSaveTimer.Start();
            }
        }

        /// <summary>
        /// The interval is a whole number of minutes from the user setting, at least
        /// AutoSaveTimerMinimumInterval. Example: a setting of 0 gives 1 minute, and a setting of
        /// 15 gives 15.
        /// </summary>
        private void setAutoSaveInterval()
        {
            mAutoSaveTimer.Interval = new TimeSpan(0, Math.Max(AutoSaveTimerMinimumInterval, Settings.Default.Behavior_AutoSaveInterval), 0);
        }

        private void autoSaveTimerCallback(object sender, EventArgs e)
        {
            // Runs autoSave synchronously through the application dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(autoSave));
        }

        private void autoSave()
        {
            // A tick after the set was closed, or with autosave off, does nothing.
            if (mMockupSet != null && mAutoSaveStream != null)
            {
                // The file is truncated and rewritten whole on each tick, so new content replaces
                // the old instead of being appended. The XmlWriter leaves the stream open for the
                // next tick.
                mAutoSaveStream.SetLength(0);
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(mAutoSaveStream))
                {
                    var serializer = new Ralbevio.LannoRex.Sketch.ObjectModel.Serialization.DnaXmlSerializer(writer, Guid.Empty);
                    serializer.WriteItem("Ralbevio.MockupSet", mMockupSet);
                }
            }
        }

        /// <summary>
        /// Derives the autosave path in the set's own folder by replacing the first character of
        /// the base name that is not a tilde with a tilde, keeping the extension. Example:
        /// C:\Docs\plan.smp gives C:\Docs\~lan.smp, and ~~ab.smp gives ~~~b.smp.
        /// </summary>
        private static string getAutoSaveFileName(string originalPath)
        {
            string folder = Path.GetDirectoryName(originalPath);
            string partialName = Path.GetFileNameWithoutExtension(originalPath);
            string result = null;
            for (int i = 0; i < partialName.Length; i++)
            {
                if (partialName[i] != '~')
                {
                    result = partialName.Substring(0, i) + '~' + partialName.Substring(i + 1) + Path.GetExtension(originalPath);
                    break;
                }
            }
            // A base name made only of tildes has no character to replace, so its first character
            // becomes an exclamation mark instead. Example: ~~.smp gives !~.smp.
            if (result == default(string))
            {
                if (partialName.Length > 0)
                {
                    result = '!' + partialName.Substring(1) + Path.GetExtension(originalPath);
                }
                else
                {
                    partialName = Path.GetFileName(originalPath);
                    if (partialName.Length > 1)
                    {
                        partialName = partialName.Substring(0) + '!' + partialName.Substring(2);
                    }
                    else if (partialName == "~")
                    {
                        partialName = "!";
                    }
                    else
                    {
                        partialName = "~";
                    }
                    result = partialName;
                }
            }
            return Path.Combine(folder, result);
        }

        /// <summary>
        /// 釋放與此物件關聯的資源。
        /// </summary>
        /// <remarks>
        /// 未儲存的改變將被拋棄
        /// </remarks>
        public void Dispose()
        {
            // Drops the open set without raising MockupSetClosing or MockupSetClosed, so unsaved
            // changes are discarded with no chance to cancel, and resetAutoSave deletes the
            // autosave file.
            setMockupSetCore(default(MockupSet), default(string));
            setFileName(default(string));
            resetAutoSave();
            OnPropertyChanged("MockupSet");
            OnPropertyChanged("MockupSetFileName");
        }

        #region 事件

        /// <summary>
        /// 圖表簿被視同已完成儲存時發生。
        /// </summary>
        public event EventHandler MockupSetSaved;

        /// <summary>
        /// 將圖表簿存檔前發生。
        /// </summary>
        public event EventHandler MockupSetSaving;

        /// <summary>
        /// 將圖表簿關閉前發生。其中的事件引數可由事件叫用者避免關閉圖表簿。
        /// </summary>
        public event CancelEventHandler MockupSetClosing;

        /// <summary>
        /// 圖表簿被關閉時發生。
        /// </summary>
        public event EventHandler MockupSetClosed;

        /// <summary>
        /// 指定的圖表簿已設為正在編輯的圖表簿時發生。
        /// </summary>
        public event EventHandler MockupSetOpened;

        /// <summary>
        /// 要求更新圖表資訊。
        /// </summary>
        public event EventHandler DiagramUpdateRequested;

        /// <summary>
        /// Each raiser copies the delegate to a local before the null check, so an unsubscribe
        /// between the check and the call cannot lead to a call on null.
        /// </summary>
        private void OnMockupSetSaved(EventArgs e)
        {
            EventHandler h = MockupSetSaved;
            if (h != null)
                h(this, e);
        }

        private void OnMockupSetSaving(EventArgs e)
        {
            EventHandler h = MockupSetSaving;
            if (h != null)
                h(this, e);
        }

        private void OnMockupSetClosing(CancelEventArgs e)
        {
            CancelEventHandler h = MockupSetClosing;
            if (h != null)
                h(this, e);
        }

        private void OnMockupSetClosed(EventArgs e)
        {
            EventHandler h = MockupSetClosed;
            if (h != null)
                h(this, e);
        }

        private void OnMockupSetOpened(EventArgs e)
        {
            EventHandler h = MockupSetOpened;
            if (h != null)
                h(this, e);
        }

        private void OnDiagramUpdateRequested(EventArgs e)
        {
            EventHandler h = DiagramUpdateRequested;
            if (h != null)
                h(this, e);
        }

        #endregion

        #region 對話盒

        /// <summary>
        /// 顯示訊息盒。
        /// </summary>
        /// <param name="messageBoxText">要用於訊息盒的文字。</param>
        /// <returns>使用者用來關閉訊息盒的結果。</returns>
        public MessageBoxResult MessageBox(string messageBoxText)
        {
            // The overloads fill in defaults step by step: the resource dialog title, an OK
            // button, no icon, no default result and default options, ending in the WindowManager
            // call.
            return MessageBox(messageBoxText, Resources.DialogTitle);
        }

        /// <summary>
        /// 顯示訊息盒。
        /// </summary>
        /// <param name="messageBoxText">要用於訊息盒的文字。</param>
        /// <param name="caption">要用來擺放訊息盒裡文字的標題。</param>
        /// <returns>使用者用來關閉訊息盒的結果。</returns>
        public MessageBoxResult MessageBox(string messageBoxText, string caption)
        {
            return MessageBox(messageBoxText, caption, MessageBoxButton.OK);
        }

        /// <summary>
        /// 顯示訊息盒。
        /// </summary>
        /// <param name="messageBoxText">要用於訊息盒的文字。</param>
        /// <param name="caption">要用來擺放訊息盒裡文字的標題。</param>
        /// <param name="button">要誰示的按鈕的指定項。</param>
        /// <returns>使用者用來關閉訊息盒的結果。</returns>
        public MessageBoxResult MessageBox(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox(messageBoxText, caption, button, MessageBoxImage.None);
        }

        /// <summary>
        /// 顯示訊息盒。
        /// </summary>
        /// <param name="messageBoxText">要用於訊息盒的文字。</param>
        /// <param name="caption">要用來擺放訊息盒裡文字的標題。</param>
        /// <param name="button">要誰示的按鈕的指定項。</param>
        /// <param name="icon">要擺放在訊息盒裡的圖示。</param>
        /// <returns>使用者用來關閉訊息盒的結果。</returns>
        public MessageBoxResult MessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox(messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        /// <summary>
        /// 顯示訊息盒。
        /// </summary>
        /// <param name="messageBoxText">要用於訊息盒的文字。</param>
        /// <param name="caption">要用來擺放訊息盒裡文字的標題。</param>
        /// <param name="button">要誰示的按鈕的指定項。</param>
        /// <param name="icon">要擺放在訊息盒裡的圖示。</param>
        /// <param name="defaultResult">要用為訊息盒的預設結果。</param>
        /// <returns>使用者用來關閉訊息盒的結果。</returns>
        public MessageBoxResult MessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBox(messageBoxText, caption, button, icon, defaultResult, default(MessageBoxOptions));
        }

        /// <summary>
        /// 顯示訊息盒。
        /// </summary>
        /// <param name="messageBoxText">要用於訊息盒的文字。</param>
        /// <param name="caption">要用來擺放訊息盒裡文字的標題。</param>
        /// <param name="button">要誰示的按鈕的指定項。</param>
        /// <param name="icon">要擺放在訊息盒裡的圖示。</param>
        /// <param name="defaultResult">要用為訊息盒的預設結果。</param>
        /// <param name="options">用來指定訊息盒的選項/行為的列舉值。</param>
        /// <returns>使用者用來關閉訊息盒的結果。</returns>
        public MessageBoxResult MessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            // Goes through WindowManager, so the main window owns the box and non-modal windows
            // stay hidden while it is open.
            return mWindowManager.MessageBox(messageBoxText, caption, button, icon, defaultResult, options);
        }

        /// <summary>
        /// 顯示對話盒。
        /// </summary>
        /// <param name="window">要做為對話盒顯示的視窗。</param>
        /// <returns>在對話盒中的按鈕如何關閉的指示。</returns>
        public bool? ShowDialog(Window window)
        {
            // WindowManager sets the owner only for the call and disposes the window afterwards
            // when it implements IDisposable.
            return mWindowManager.ShowDialog(window);
        }

        /// <summary>
        /// 以模態視窗開啟列印對話盒。
        /// </summary>
        /// <param name="printDialog">列印對話盒物件。</param>
        /// <returns>在對話盒中的按鈕如何關閉的指示。</returns>
        public bool? ShowDialog(System.Windows.Controls.PrintDialog printDialog)
        {
            return mWindowManager.ShowDialog(printDialog);
        }

        /// <summary>
        /// 以模態視窗開啟檔案選擇對話盒。
        /// </summary>
        /// <param name="dialog">檔案選擇對話盒物件。</param>
        /// <returns>在對話盒中的按鈕如何關閉的指示。</returns>
        public bool? ShowDialog(Microsoft.Win32.CommonDialog dialog)
        {
            return mWindowManager.ShowDialog(dialog);
        }

        /// <summary>
        /// 以模態視窗開啟檔案選擇對話盒。
        /// </summary>
        /// <param name="dialog">檔案選擇對話盒物件。</param>
        /// <returns>在對話盒中的按鈕如何關閉的指示。</returns>
        public bool? ShowDialog(System.Windows.Forms.CommonDialog dialog)
        {
            // Only DialogResult.OK maps to true; Cancel and every other result give false, never
            // null.
            return mWindowManager.ShowDialog(dialog);
        }

        /// <summary>
        /// 以非模態視窗開啟一個視窗。
        /// </summary>
        /// <param name="searchCallback">用來搜尋先前開啟過的視窗。</param>
        /// <param name="createCallback">若沒有相符的先前開啟視窗 (<paramref name="searchCallback"/>
        /// 會被找找到每一個先前開啟的視窗以尋求相符對象)，則以些方法建立一個新視窗。</param>
        public void Show(Func<Window, bool> searchCallback, Func<Window> createCallback)
        {
            mWindowManager.Show(searchCallback, createCallback);
        }

        /// <summary>
        /// 搜尋非模態視窗。
        /// </summary>
        /// <param name="searchCallback">搜尋條件。</param>
        /// <returns>若有相符的視窗，則為該視窗；若沒有，則為<b>null</b>。</returns>
        public Window FindOpenWindow(Func<Window, bool> searchCallback)
        {
            return mWindowManager.FindOpenWindow(searchCallback);
        }
        #endregion

        /// <summary>
        /// Treats the non-modal windows as a stack whose end is the most recently shown. A modal
        /// dialog hides them all. When a dialog ends or a window closes, hidden windows are shown
        /// again from the end backwards until a visible one is met. mIsDialogShowing stops that
        /// re-showing while a dialog is still open.
        /// </summary>
        private class WindowManager
        {
            public WindowManager(ApplicationContext context, Window dialogOwner)
            {
                this.mContext = context;
                this.mDialogOwner = dialogOwner;
                this.mNonModalWindows = new List<Window>();
            }

            private List<Window> mNonModalWindows;
            /// <summary>
            /// True for the whole time a modal dialog or message box is up; while it is true,
            /// showNonModalWindowIfPossible shows nothing, so a window closing during the dialog
            /// does not bring the others back early.
            /// </summary>
            private bool mIsDialogShowing;
            private Window mDialogOwner;
            private ApplicationContext mContext;

            public MessageBoxResult MessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
            {
                try
                {
                    mIsDialogShowing = true;
                    hideNonModalWindows();
                    // hideNonModalWindows runs before the box appears, and the finally shows the
                    // windows again even when Show throws.
                    return System.Windows.MessageBox.Show(mDialogOwner, messageBoxText, caption, button, icon, defaultResult, options);
                }
                finally
                {
                    mIsDialogShowing = false;
                    showNonModalWindowIfPossible();
                }
            }

            public bool? ShowDialog(Window window)
            {
                try
                {
                    mIsDialogShowing = true;
                    hideNonModalWindows();
                    // The owner is set only for the call and cleared in the finally; the window is
                    // then disposed if it implements IDisposable.
                    window.Owner = mDialogOwner;
                    return window.ShowDialog();
                }
                finally
                {
                    window.Owner = default(Window);
                    mIsDialogShowing = false;
                    showNonModalWindowIfPossible();
                    IDisposable disposable = window as IDisposable;
                    if (disposable != default(IDisposable))
                    {
                        disposable.Dispose();
                    }
                }
            }

            public bool? ShowDialog(System.Windows.Controls.PrintDialog printDialog)
            {
                try
                {
                    mIsDialogShowing = true;
                    hideNonModalWindows();
                    return printDialog.ShowDialog();
                }
                finally
                {
                    mIsDialogShowing = false;
                    showNonModalWindowIfPossible();
                }
            }

            public bool? ShowDialog(Microsoft.Win32.CommonDialog dialog)
            {
                try
                {
                    mIsDialogShowing = true;
                    hideNonModalWindows();
                    return dialog.ShowDialog(mDialogOwner);
                }
                finally
                {
                    mIsDialogShowing = false;
                    showNonModalWindowIfPossible();
                }
            }

            public bool? ShowDialog(System.Windows.Forms.CommonDialog dialog)
            {
                try
                {
                    mIsDialogShowing = true;
                    hideNonModalWindows();
                    // Windows Forms dialogs take an IWin32Window owner, so the WPF owner's handle
                    // is wrapped; only OK counts as true.
                    return (dialog.ShowDialog(new Win32Window(mDialogOwner)) == System.Windows.Forms.DialogResult.OK);
                }
                finally
                {
                    mIsDialogShowing = false;
                    showNonModalWindowIfPossible();
                }
            }

            /// <summary>
            /// Reuses a window that searchCallback matches, or else creates one with
            /// createCallback. All other non-modal windows are hidden first and not shown again
            /// here, so only the chosen window is visible; the rest return as the windows above
            /// them close.
            /// </summary>
            public void Show(Func<Window, bool> searchCallback, Func<Window> createCallback)
            {
                if (searchCallback == null)
                {
                    throw new ArgumentNullException("searchCallback");
                }
                if (createCallback == null)
                {
                    throw new ArgumentNullException("createCallback");
                }

                hideNonModalWindows();

                Window window = null;
                foreach (Window w in mNonModalWindows)
                {
                    if (searchCallback(w))
                    {
                        window = w;
                        break;
                    }
                }

                if (window != default(Window))
                {
                    // Moving the match to the end puts it on top of the stack that
                    // showNonModalWindowIfPossible walks from the end.
                    mNonModalWindows.Remove(window);
                    mNonModalWindows.Add(window);
                    window.Show();
                }
                else
                {
                    window = createCallback();
                    // Closed is hooked before Show, so the window leaves the list whenever it
                    // closes.
                    window.Closed += new EventHandler(window_Closed);
                    mNonModalWindows.Add(window);
                    window.Owner = mDialogOwner;
                    // Going through window_Closed also re-shows the hidden windows, so a failed
                    // Show does not leave every other non-modal window hidden.
                    try
                    {
                        window.Show();
                    }
                    catch (InvalidOperationException)
                    {
                        // 視窗無法顯示時，視同已關閉。
                        window_Closed(window, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Searches every tracked window, hidden or visible, in list order from the bottom of
            /// the stack, and returns the first match or null.
            /// </summary>
            public Window FindOpenWindow(Func<Window, bool> searchCallback)
            {
                foreach (Window w in mNonModalWindows)
                {
                    if (searchCallback.Invoke(w))
                    {
                        return w;
                    }
                }
                return default(Window);
            }

            /// <summary>
            /// Unhooks and removes the closed window, shows again the windows it was covering, then
            /// clears its owner and disposes it if it implements IDisposable.
            /// </summary>
            void window_Closed(object sender, EventArgs e)
            {
                Window window = (Window)sender;
                window.Closed -= new EventHandler(window_Closed);
                int index = mNonModalWindows.IndexOf(window);
                mNonModalWindows.RemoveAt(index);

                showNonModalWindowIfPossible();

                window.Owner = default(Window);
                IDisposable disposable = window as IDisposable;
                if (disposable != default(IDisposable))
                {
                    disposable.Dispose();
                }
            }

            /// <summary>
            /// Walks from the newest window down, showing each hidden one and stopping at the first
            /// that is already visible. Example: with the list A, B, C where C is hidden and B is
            /// visible, only C is shown; with all three hidden, C, B and then A are shown.
            /// </summary>
            private void showNonModalWindowIfPossible()
            {
                if (!mIsDialogShowing)
                {
                    for (int i = mNonModalWindows.Count - 1; i >= 0; i--)
                    {
                        if (mNonModalWindows[i].Visibility != Visibility.Visible)
                        {
                            mNonModalWindows[i].Show();
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Hides every tracked window without removing it, so showNonModalWindowIfPossible can
            /// bring them back later.
            /// </summary>
            private void hideNonModalWindows()
            {
                foreach (var window in mNonModalWindows)
                {
                    window.Hide();
                }
            }

            /// <summary>
            /// Adapts a WPF window to the Windows Forms IWin32Window owner interface by exposing
            /// its native handle through WindowInteropHelper.
            /// </summary>
            private class Win32Window : System.Windows.Forms.IWin32Window
            {
                public Win32Window(System.Windows.Window window)
                {
                    this.mWindow = window;
                    this.mHelper = new System.Windows.Interop.WindowInteropHelper(window);
                }

                private System.Windows.Window mWindow;
                private System.Windows.Interop.WindowInteropHelper mHelper;

                public IntPtr Handle
                {
                    get { return mHelper.Handle; }
                }
            }
        }

        /// <summary>
        /// Keeps CacheCount size slots, three by default, each pairing one width and height with
        /// its own table of previews per diagram. A request for a size held by no slot evicts the
        /// slot after the last one used, so the slots are reused round-robin.
        /// </summary>
        private class DiagramPreviewCache
        {
            /// <summary>
            /// Parallel arrays indexed by slot hold the width, the height and the preview table of
            /// each slot; an unused slot has the size 0 by 0.
            /// </summary>
            private int[] mKnownWidths;
            private int[] mKnownHeights;
            private Dictionary<DiagramInfo, ImageSource>[] mPremadePreviewTables;
            /// <summary>
            /// Slot of the last request: searches start here, and a miss evicts the slot right
            /// after it.
            /// </summary>
            private int mLastCacheIndex;

            public DiagramPreviewCache()
            {
                mKnownWidths = new int[0];
                mKnownHeights = new int[0];
                mPremadePreviewTables = new Dictionary<DiagramInfo, ImageSource>[0];
                this.CacheCount = 3;
            }

            /// <summary>
            /// Slot count, at least 1. Resizing keeps the existing slots, adds new ones with empty
            /// tables and size 0 by 0, and drops the slots past the new count when shrinking.
            /// </summary>
            public int CacheCount
            {
                get { return mKnownWidths.Length; }
                set
                {
                    value = Math.Max(1, value);
                    if (value != this.CacheCount)
                    {
                        int prevValue = mKnownWidths.Length;
                        Array.Resize(ref mKnownWidths, value);
                        Array.Resize(ref mKnownHeights, value);
                        Array.Resize(ref mPremadePreviewTables, value);
                        for (int i = prevValue; i < mPremadePreviewTables.Length; i++)
                        {
                            mPremadePreviewTables[i] = new Dictionary<DiagramInfo, ImageSource>();
                        }
                    }
                }
            }

            /// <summary>
            /// Example with three slots and the last index at 0: 100×80 misses and takes slot 1,
            /// 200×160 takes slot 2, 50×40 takes slot 0, and 300×240 then takes slot 1 again,
            /// clearing the 100×80 previews.
            /// </summary>
            public ImageSource GetDiagramPreview(DiagramInfo diagram, int width, int height)
            {
                int cacheIdx = -1;
                for (int i = 0; i < mKnownWidths.Length; i++)
                {
                    int j = (mLastCacheIndex + i) % mKnownWidths.Length;
                    if (width == mKnownWidths[j] && height == mKnownHeights[j])
                    {
                        cacheIdx = j;
                        break;
                    }
                }
                if (cacheIdx == -1)
                {
                    // A miss clears the chosen slot before it is relabelled, so previews of its
                    // old size are never returned for the new size.
                    cacheIdx = (mLastCacheIndex + 1) % mKnownWidths.Length;
                    mPremadePreviewTables[cacheIdx].Clear();
                }

                mLastCacheIndex = cacheIdx;
                mKnownWidths[cacheIdx] = width;
                mKnownHeights[cacheIdx] = height;

                ImageSource result;
                if (!mPremadePreviewTables[cacheIdx].TryGetValue(diagram, out result))
                {
                    // The slot is checked again after rendering. If CacheCount shrank past it or
                    // it was given another size in the meantime, the image is returned without
                    // being cached.
                    result = DiagramUI.GetDiagramImage(diagram, width, height, double.NaN, true);
                    if (cacheIdx >= mKnownWidths.Length || mKnownWidths[cacheIdx] != width || mKnownHeights[cacheIdx] != height) // 製作預覽圖期間快取設定已被變更，不加入快取
                    {
                        return result;
                    }

                    ImageSource presetResult;
                    // A preview added for the same diagram during rendering is kept and the new
                    // image is returned without replacing it, so Add never meets a duplicate key.
                    if (!mPremadePreviewTables[cacheIdx].TryGetValue(diagram, out presetResult))
                    {
                        mPremadePreviewTables[cacheIdx].Add(diagram, result);
                    }
                }
                return result;
            }

            /// <summary>
            /// Empties every slot and resets its size to 0 by 0; the Reset branch of the collection
            /// handler calls it because any diagram may have changed.
            /// </summary>
            public void Clear()
            {
                for (int i = 0; i < mPremadePreviewTables.Length; i++)
                {
                    mKnownWidths[i] = mKnownHeights[i] = 0;
                    mPremadePreviewTables[i].Clear();
                }
            }

            /// <summary>
            /// Drops one diagram's previews from every slot; the slot sizes and the other diagrams'
            /// previews stay.
            /// </summary>
            public void Remove(DiagramInfo diagram)
            {
                for (int i = 0; i < mPremadePreviewTables.Length; i++)
                {
                    mPremadePreviewTables[i].Remove(diagram);
                }
            }
        }
    }
}
