using System;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Storage;
using Boost.Engine.Threading;
using Boost.Engine.Xml;

namespace Boost
{
    // Replaces IsolatedStorageDevice and IsolatedStorageFile
    class GameStorage : IDisposable
    {
        // Stuff used to talk to the storage thread
        private System.Threading.Thread thread;
        /// <summary>
        /// Actions queued from the main thread and run on the storage thread in order; a null
        /// action is the signal for the thread to stop.
        /// </summary>
        private WorkQueue<Action> work;
        /// <summary>
        /// Actions queued by the storage thread and run on the main thread by Update, so the
        /// device, data and load flags are only set on the main thread.
        /// </summary>
        private WorkQueue<Action> callback;

        /// <summary>
        /// Starting the thread at once shows the device selector and begins loading, so construct
        /// this only when the prompt is wanted.
        /// </summary>
        public GameStorage()
        {
            thread = new System.Threading.Thread(XnaStorageThread);
            work = new WorkQueue<Action>();
            callback = new WorkQueue<Action>();
            thread.Start();
        }

        /// <summary>
        /// Blocks until the storage thread has run every queued save, so a pending save finishes
        /// before this returns.
        /// </summary>
        public void Dispose()
        {
            // Tell the storage thread there's no more work to do
            work.Enqueue(null);
            // Join must follow the null enqueue; without it the storage thread would wait forever
            // and Join would never return.
            thread.Join();

            // Dispose just in case
            thread = null;
            work = null;
            callback = null;
        }

        // If this is the first launch, the storage device may not have been
        // chosen yet. This is how the user chooses the storage device, if it
        // hasn't been selected, don't show any load/save icons
        private bool isDeviceSelected;
        public bool IsDeviceSelected { get { return isDeviceSelected; } }

        // No memory card?
        private bool isDevicePresent;
        public bool IsDevicePresent { get { return isDevicePresent; } }

        // We don't care specificly if it was loaded or loaded from disk, since that will
        // be done automaticly. We do want to ensure we don't overrite saved data with
        // new data however.
        // If you want the OODT to see only saved data, then StorageData will be null until true
        private bool isLoadComplete;
        public bool IsLoadComplete { get { return isLoadComplete; } }

        // This may be wrong, but it is given when you get it so make sure you actually check it!
        private GameStorageData storageData;
        public GameStorageData StorageData { get { return storageData; } }

        // If we are saving/loading
        private volatile bool isBusy;
        public bool IsBusy { get { return isBusy; } }

        /// <summary>
        /// Runs at most one callback per call, so device selection and load completion reach the
        /// main thread on separate frames, in the order queued.
        /// </summary>
        public void Update()
        {
            // Do this in Update(), so the main thread knows this has been completed
            Action action;
            if (callback.TryDequeue(out action))
                if (action != null)
                    action();
        }

        private void DeviceSelected(bool devicePresent)
        {
            // Store the data in this class
            // Invalidates the icon really, but saves a lot of logic
            isDeviceSelected = true;
            isDevicePresent = devicePresent;
        }

        // Called on the main thread
        private void LoadedData(GameStorageData data)
        {
            // Keep the data
            storageData = data;
            // Options are applied before the flag is set, so anything waiting on IsLoadComplete
            // already sees the loaded options.
            Globals.Game.ApplyOptions();
            isLoadComplete = true;
        }

        // The callback passes the data into the OODT,
        // such that a method in this class never calls the OODT.
        public void SubmitChangedData()
        {
            // A copy taken here on the main thread is saved, so the main thread can keep editing
            // the data while the storage thread writes it. This must not be called before
            // IsLoadComplete, or storageData is still null.
            GameStorageData copy = storageData.Duplicate();
            work.Enqueue(() => SaveData(copy));
        }


        // Run by the storage thread
        private void XnaStorageThread()
        {
            // Any failure in the selector leaves device null, which later loads and saves treat as
            // having no device.
            try
            {
                // Ask the user what device they want to save to
                IAsyncResult r = StorageDevice.BeginShowSelector(null, null);

                // Block till we're done loading
                r.AsyncWaitHandle.WaitOne();

                device = StorageDevice.EndShowSelector(r);

                r.AsyncWaitHandle.Close();
            }
            catch
            {
            }
            // The device reference is read on this thread; the main thread is only told whether
            // one exists.
            callback.Enqueue(() => DeviceSelected(device != null));

            // Load the first data
            GameStorageData fileData = LoadData();

            // Did we load anything?
            if (fileData == null)
                fileData = new GameStorageData();

            // Store it
            callback.Enqueue(() => LoadedData(fileData));

            // Now infinite loop doing work until we're done
            while (true)
            {
                // Do some work
                Action todo = work.WaitDequeue();

                // Stop work
                if (todo == null)
                    return;

                // Do work
                todo();
            }
        }

        // File info
        private readonly string ContainerName = "OTO Saved Game";
        private readonly string FileName = "otodata.xml";

        private StorageDevice device;

        // If we get an exception, return null,
        // maybe bring this to the mainthread latter?
        private GameStorageData LoadData()
        {
            // Bad things CAN happen
            isBusy = true;
            try
            {
                // No device?
                if (device == null)
                    return null;

                // Get the container, fileName
                IAsyncResult r = device.BeginOpenContainer(ContainerName, null, null);

                // Block till we're done loading
                r.AsyncWaitHandle.WaitOne();

                // Opened the file
                using (StorageContainer c = device.EndOpenContainer(r))
                {
                    // Close holding of the handle
                    r.AsyncWaitHandle.Close();

                    if (c == null)
                        return null;
                    if (!c.FileExists(FileName))
                        return null;

                    // The file opens read only, so a failed load never changes what is on the
                    // device.
                    using (XmlReader x = new XmlReaderEx(XmlReader.Create(c.OpenFile(FileName, FileMode.Open, FileAccess.Read), XmlReaderEx.Settings)))
                    {
                        // Moves the reader onto the first node before GameStorageData.Read parses
                        // it.
                        x.Read();
                        return GameStorageData.Read(x);
                    }
                }
            }
            catch
            {
                // Every failure becomes null, which the caller turns into fresh default data, so a
                // corrupt file gives defaults and not a crash.
                return null;
            }
            finally
            {
                isBusy = false;
            }
        }

        private void SaveData(GameStorageData data)
        {
            isBusy = true;

            try
            {
                if (data == null)
                    return;

                // No device?
                if (device == null)
                    return;

                // Get the container, fileName
                IAsyncResult r = device.BeginOpenContainer(ContainerName, null, null);

                // Block till we're done loading
                r.AsyncWaitHandle.WaitOne();


                // Opened the file
                using (StorageContainer c = device.EndOpenContainer(r))
                {
                    // Close holding of the handle
                    r.AsyncWaitHandle.Close();

                    if (c == null)
                        return;

                    // FileMode.Create truncates the old file, so an exception partway through the
                    // write can leave a partial file behind.
                    using (XmlWriter x = XmlWriter.Create(c.OpenFile(FileName, FileMode.Create, FileAccess.Write), XmlWriterEx.Settings))
                        data.Write(x);
                }
            }
            catch
            {
            }
            finally
            {
                isBusy = false;
            }
        }
    }
}
