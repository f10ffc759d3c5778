/*
 * Saves and loads one StorageData object on background threads, so the game thread does not wait
 * for device selection or file access. SaveData and LoadData check and set their flags inside a
 * lock, so while one operation runs any further request returns without doing anything; IsWorking
 * reports that state. Each worker thread first makes sure a storage device is chosen, polling
 * until the selector callback arrives, then opens the Saves container, picks a file name and
 * writes or reads the data. If no device results, storage stays disabled and every later request
 * returns at once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;

namespace IndieEngine
{
    public class StorageModule
    {
        private static StorageModule instance;
        private bool isSaving = false;
        private bool isLoading = false;
        /// <summary>
        /// Set once no storage device could be obtained; nothing in the class clears it.
        /// </summary>
        private bool storageDisabled = false;
        private string applicationName = "Flapping Avatars";
        private bool useCommonFile = false;
        private StorageData storageData;
        private StorageDevice storageDevice = null;
        /// <summary>
        /// True from the start of the device selector until its callback delivers a result;
        /// CheckStorageDevice polls it.
        /// </summary>
        private bool callbackPending = false;

        public static StorageModule Get
        {
            get { return instance; }
        }

        public StorageData StorageData
        {
            get { return storageData; }
        }

        public string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        public bool IsWorking
        {
            get{
                return isSaving || isLoading;
            }
        }

        public StorageModule()
        {
            instance = this;
        }


        public void SaveData(StorageData data, bool useCommonFile)
        {
            lock (this)
            {
                if (storageDisabled)
                    return;

                // Save and load share one set of checks, so a save requested during a load is
                // dropped rather than queued.
                if (isSaving)
                    return;

                if (isLoading)
                    return;

                isSaving = true;
                // The object is kept by reference and written later on the worker thread, so
                // changes made to it before the write may still be saved.
                storageData = data;
                this.useCommonFile = useCommonFile;
                Thread saveThread = new Thread(SaveDataThread);
                saveThread.Start();
            }
        }

        public void LoadData(bool useCommonFile)
        {
            lock (this)
            {
                if (storageDisabled)
                    return;

                if (isSaving)
                    return;

                if (isLoading)
                    return;

                isLoading = true;
                this.useCommonFile = useCommonFile;
                Thread loadThread = new Thread(LoadDataThread);
                loadThread.Start();
            }
        }

        private void CheckStorageDevice()
        {
            // Ask the user to select a device to store saved data
            if (storageDevice == null)
                chooseDevice();
            // If BeginShowSelector throws, callbackPending is false again, the loop ends at once, and
            // storage is disabled.
            while (storageDevice == null && callbackPending)
                Thread.Sleep(1);
            // A selector that produced no device leaves storageDevice null, which disables storage
            // for the rest of the run.
            if (storageDevice == null)
                storageDisabled = true;
        }

        private string GetFilePath()
        {
            string filePath = "";
            // Either one shared file for all players, or one named after the main player's
            // signed-in gamertag, or _gamer.sav when that player is not signed in.
            if (useCommonFile)
            {
                filePath = "common_data.sav";
            }
            else
            {
                SignedInGamer player1 = Gamer.SignedInGamers[InputModule.Get.MainPlayerIndex];
                if (player1 != null)
                {
                    filePath = player1.Gamertag + ".sav";
                }
                else
                {
                    filePath = "_gamer.sav";
                }
            }
            return filePath;
        }

        private void SaveDataThread()
        {
            try
            {
                CheckStorageDevice();
                if (storageDisabled)
                {
                    isSaving = false;
                    return;
                }
                string filePath = GetFilePath();
                using (StorageContainer container = OpenContainer(storageDevice, "Saves"))
                {
                    // A missing file is created empty first, and opening with Truncate then drops
                    // any old contents longer than the new data.
                    if (!container.FileExists(filePath))
                    {
                        Stream stream = container.CreateFile(filePath);
                        stream.Close();
                    }
                    if (container.FileExists(filePath))
                    {
                        using (Stream stream = container.OpenFile(filePath, FileMode.Truncate, FileAccess.Write, FileShare.None))
                            storageData.StoreToStream(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the flag below is still cleared so later requests can
                // run.
                System.Diagnostics.Debug.WriteLine("Exception during save:" + ex.Message);
            }
            isSaving = false;
        }

        private void LoadDataThread()
        {
            try
            {
                CheckStorageDevice();
                if (storageDisabled)
                {
                    isLoading = false;
                    return;
                }
                using (StorageContainer container = OpenContainer(storageDevice, "Saves"))
                {
                    string filePath = GetFilePath();
                    // A fresh object replaces the old one before reading, so a missing file leaves
                    // default data, and a failed read leaves whatever had been filled in before
                    // the exception.
                    storageData = new StorageData();
                    if (container.FileExists(filePath))
                    {
                        using (Stream stream = container.OpenFile(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            storageData.LoadFromStream(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Exception during load:" + ex.Message);
            }
            isLoading = false;
        }

        void deviceSelectorCallback(IAsyncResult result)
        {
            try
            {
                // Only a completed result clears callbackPending, and the device stored here is
                // what ends the wait in CheckStorageDevice.
                if (result != null && result.IsCompleted)
                {
                    storageDevice = StorageDevice.EndShowSelector(result);
                    callbackPending = false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Exception during device selector:" + ex.Message);
            }
        }

        public void chooseDevice()
        {
            try
            {
                // Raised before the selector starts, since its callback may clear it before
                // BeginShowSelector returns.
                callbackPending = true;
                StorageDevice.BeginShowSelector(deviceSelectorCallback, null);
            }
            catch (Exception ex)
            {
                callbackPending = false;
                System.Diagnostics.Debug.WriteLine("Exception during device selector BEGIN:" + ex.Message);
            }
        }

        /// <summary>
        /// Blocks the calling thread until the container is open; it is called only from the save
        /// and load worker threads.
        /// </summary>
        static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            // Open a storage container.
            IAsyncResult result = storageDevice.BeginOpenContainer(saveGameName, null, null);

            // Wait for the WaitHandle to become signaled
            result.AsyncWaitHandle.WaitOne();

            // Get the StorageContainer.
            StorageContainer container = storageDevice.EndOpenContainer(result);

            // Close the wait handle.
            result.AsyncWaitHandle.Close();

            return container;
        }
    }
}
