/*
 * Gives cooperative file locking through two companion files beside the target: a ".lck" file that
 * this instance keeps open and a ".lcknfo" text file naming the file, user and machine. LockFile
 * first retries clearing leftover companion files, then creates both files and stores the open
 * lock stream in a dictionary keyed by the path string. UnlockFile closes that stream and deletes
 * both files. The dictionary is the state these methods share, and the finalizer closes any
 * streams still in it. Unlocking only works on the same instance that did the locking, called with
 * the same path string.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TorvoVan
{
    public class FileFunctions
    {
        #region Class Variables
        /// <summary>
        /// Both extensions are appended to the full target path, so "data.xml" is guarded by
        /// "data.xml.lck" and "data.xml.lcknfo".
        /// </summary>
        private const string LOCKFILE_EXTENSION = ".lck";
        private const string LOCKFILEINFO_EXTENSION = ".lcknfo";

        private string m_MachineName;
        private string m_MachineUsername;
        /// <summary>
        /// Open lock streams, keyed by the exact path passed to LockFile; an entry exists only
        /// between a successful LockFile and the matching UnlockFile.
        /// </summary>
        private Dictionary<String, FileStream> m_Filestreams;
        #endregion


        #region Constructors
        public FileFunctions(string pMachineName, string pMachineUsername)
        {
            m_Filestreams = new Dictionary<string, System.IO.FileStream>();
            m_MachineName = pMachineName;
            m_MachineUsername = pMachineUsername;
        }

        /// <summary>
        /// Closes every lock stream still held, so the ".lck" files are released when the object is
        /// collected; the companion files themselves are not deleted here.
        /// </summary>
        ~FileFunctions()
        {
            foreach (KeyValuePair<String, FileStream> pair in m_Filestreams)
            {
                pair.Value.Close();
            }
        }

        #endregion


        #region Private Functions
        /// <summary>
        /// Always throws OpenFileTimeoutException. When the lock info file exists and can be read,
        /// its text is appended to the message; any read failure leaves only the base message.
        /// </summary>
        void throwFileLockedException(string lockInfoPath, string filePath)
        {
            string exceptionString = string.Empty;
            TextReader lockFileReader = null;
            try
            {
                if (File.Exists(lockInfoPath))
                {
                    lockFileReader = new StreamReader(lockInfoPath);
                    string strLockInfo = lockFileReader.ReadToEnd();
                    lockFileReader.Close();
                    if (strLockInfo != null && strLockInfo.Length > 0)
                    {
                        exceptionString = "Lock file details:\n" + strLockInfo;
                    }
                }
            }
            catch (Exception)
            {
                if (lockFileReader != null)
                {
                    lockFileReader.Close();
                }
            }

            throw new OpenFileTimeoutException("Timeout while waiting for Lock to be removed." + exceptionString, filePath);
        }

        /// <summary>
        /// Returns true when no lock info file exists, or when the lock file could be opened and both
        /// companion files were deleted. An IOException while opening the lock file is taken to
        /// mean the lock is still in use, and gives false.
        /// </summary>
        private bool clearLockFiles(string lockInfoPath, string lockPath)
        {
            FileStream fsLck = null;

            try
            {
                if (!File.Exists(lockInfoPath))
                {
                    return true;
                }

                fsLck = new FileStream(lockPath, FileMode.OpenOrCreate);
                fsLck.Close();

                Utils.SafeFileDelete(lockPath);
                Utils.SafeFileDelete(lockInfoPath);

                return true;
            }
            catch (IOException)
            {
                if (fsLck != null)
                {
                    fsLck.Close();
                }
            }

            return false;
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Lock the specified file by opening it to prevent other programs from 
        /// modifying it.  Also, writes lock information to a companion lock info file.
        /// </summary>
        /// <param name="pFilepath">The file to lock</param>
        public void LockFile(string pFilepath)
        {
            string lockInfoPath = pFilepath + LOCKFILEINFO_EXTENSION;
            string lockPath = pFilepath + LOCKFILE_EXTENSION;

            int i = 0;
            // Up to ten attempts 100 ms apart, so roughly one second of waiting before giving up;
            // i reaches 10 only when every attempt failed.
            for (; i < 10; ++i)
            {
                if (clearLockFiles(lockInfoPath, lockPath))
                {
                    break;
                }

                System.Threading.Thread.Sleep(100);
            } // for

            if (i >= 10)
            {
                throwFileLockedException(lockInfoPath, pFilepath);
            }


            FileStream lockStream = null, infoStream = null;

            try
            {
                // CreateNew throws IOException if the lock file already exists, and the catch
                // below turns that into cleanup and a rethrow.
                lockStream = new FileStream(lockPath, FileMode.CreateNew);
                lockStream.Lock(0, lockStream.Length);

                infoStream = new FileStream(lockInfoPath, FileMode.CreateNew);
                StreamWriter strmWrtr = new StreamWriter(infoStream);
                strmWrtr.WriteLine("Filename=" + pFilepath);
                strmWrtr.WriteLine("Username=" + m_MachineUsername);
                strmWrtr.WriteLine("Machine=" + m_MachineName);
                strmWrtr.Flush();
                strmWrtr.Close();
                infoStream.Close();

                // The stream stays open after this method returns; it is what holds the lock until
                // UnlockFile or the finalizer closes it.
                m_Filestreams.Add(pFilepath, lockStream);
            }
            catch (IOException)
            {
                // On failure the lock stream is closed and its file deleted, the info stream is
                // closed, and the original exception is rethrown.
                if (lockStream != null)
                {
                    lockStream.Close();
                    Utils.SafeFileDelete(lockPath);
                    m_Filestreams.Remove(pFilepath);
                }
                if (infoStream != null)
                {
                    infoStream.Close();
                }

                throw;
            }
        }

        /// <summary>
        /// Unlock a currently locked file.  Also removes the lock
        /// information file.
        /// </summary>
        /// <param name="pFilepath">The file to unlock</param>
        /// <returns>True if the file was unlocked</returns>
        public bool UnlockFile(string pFilepath)
        {
            // Returns false when this instance holds no stream for the path, for example when
            // another instance or a different path string did the locking.
            bool retVal = false;

            if (m_Filestreams.ContainsKey(pFilepath))
            {
                using (FileStream lockStream = m_Filestreams[pFilepath])
                {
                    if (lockStream != null)
                    {
                        // The stream is closed first because the ".lck" file cannot be deleted
                        // while this instance still holds it open.
                        lockStream.Close();

                        Utils.SafeFileDelete(pFilepath + LOCKFILEINFO_EXTENSION);
                        Utils.SafeFileDelete(pFilepath + LOCKFILE_EXTENSION);

                        m_Filestreams.Remove(pFilepath);
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// This function will return the filename with no path information.
        /// </summary>
        public static string GetFileNameOnly(string fileFullName)
        {
            // Forward slashes become backslashes so that both separators count. For
            // "C:/data/a.txt" the last backslash is at index 7 and "a.txt" is returned. A name
            // whose only separator is at index 0, such as "\a.txt", comes back unchanged.
            fileFullName = fileFullName.Replace('/', '\\');
            int lastSlashIndex = fileFullName.LastIndexOf('\\');

            if (lastSlashIndex > 0)
            {
                return fileFullName.Substring(lastSlashIndex + 1);
            }

            return fileFullName;
        }
        #endregion
    }//Class
}//Namespace
