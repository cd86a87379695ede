/*
 * Builds an ISO image of a folder through the IMAPI2 file-system image COM object and copies the
 * result into a file on disk. CreateIso checks the folder, creates the image object by ProgID,
 * fills it from the folder, then streams the finished image into the destination file. Every COM
 * object it touches is released, in finally blocks or before an error is thrown, from the innermost
 * outward. The static fields hold form-wide state shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;

namespace LanreNia
{
    public partial class MainForm : Form
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int RegisterWindowMessage(string lpString);
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so
        /// separate running copies can exchange this message.
        /// </summary>
        private static readonly int WM_SHOW_SETUP_TAB = RegisterWindowMessage("ArcadeBox_ShowSetupTab");
        private static Mutex? singleInstanceMutex = null;
        private static bool isStandInMounted = false;
        /// <summary>
        /// Keys compare ignoring case, so the same drive written in upper or lower case maps to one
        /// entry.
        /// </summary>
        private static readonly Dictionary<string, bool> floppyDriveReadyStates = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> knownDriveMediaKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts at DateTime.MinValue, which is earlier than any real launch time.
        /// </summary>
        private static DateTime lastHtaLaunchTime = DateTime.MinValue;
        private static bool isFloppyWatcherRunning = false;

        public static class IsoCreator
        {
            private const int FsiFileSystemISO9660 = 1;
            private const int FsiFileSystemJoliet = 2;

            [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            private static extern int SHCreateStreamOnFile(string pszFile, uint grfMode, out System.Runtime.InteropServices.ComTypes.IStream ppstm);

            /// <summary>
            /// Throws if the folder is missing, if IMAPI2FS is not registered, if no image stream
            /// is produced, or if the destination file cannot be opened.
            /// </summary>
            public static void CreateIso(string sourceDirectory, string destinationIsoPath, string volumeName)
            {
                if (!System.IO.Directory.Exists(sourceDirectory))
                {
                    throw new System.IO.DirectoryNotFoundException("Source directory not found: " + sourceDirectory);
                }

                // Returns null rather than throwing when the ProgID is not registered, which is
                // turned into PlatformNotSupportedException below.
                Type? msftFileSystemImageType = Type.GetTypeFromProgID("IMAPI2FS.MsftFileSystemImage");
                if (msftFileSystemImageType == null)
                {
                    throw new System.PlatformNotSupportedException("IMAPI2FS is not available on this version of Windows.");
                }

                // Late-bound through dynamic, so the property and method names below are resolved
                // only at run time.
                dynamic fsi = Activator.CreateInstance(msftFileSystemImageType)!;

                try
                {
                    // Combining both flags makes one image that carries both file systems.
                    fsi.FileSystemsToCreate = FsiFileSystemISO9660 | FsiFileSystemJoliet;
                    fsi.VolumeName = volumeName;
                    fsi.FreeMediaBlocks = 0;

                    dynamic fsiDir = fsi.Root;
                    // Passing false adds the folder's contents rather than the folder itself.
                    fsiDir.AddTree(sourceDirectory, false);

                    dynamic fsiResult = fsi.CreateResultImage();
                    var resultStream = fsiResult.ImageStream as System.Runtime.InteropServices.ComTypes.IStream;

                    if (resultStream == null)
                    {
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(fsiResult);
                        throw new System.InvalidOperationException("Failed to generate the image stream from IMAPI2.");
                    }

                    int hr = SHCreateStreamOnFile(destinationIsoPath, 0x1001, out var outStream);
                    if (hr != 0 || outStream == null)
                    {
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(resultStream);
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(fsiResult);
                        throw new System.Runtime.InteropServices.MarshalDirectiveException($"Failed to create destination file. HRESULT: {hr:X}");
                    }

                    try
                    {
                        // The size reported here is the full length handed to CopyTo, so the whole
                        // image is copied in one call.
                        resultStream.Stat(out var stat, 1);
                        // CopyTo writes 64-bit read and written counts into these buffers, so each
                        // needs 8 bytes.
                        IntPtr ptrBytesRead = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                        IntPtr ptrBytesWritten = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                        
                        try 
                        {
                            resultStream.CopyTo(outStream, stat.cbSize, ptrBytesRead, ptrBytesWritten);
                            // Commit flushes the written data to the file before the stream is
                            // released.
                            outStream.Commit(0);
                        }
                        finally
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrBytesRead);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrBytesWritten);
                        }
                    }
                    finally
                    {
                        // Releasing the file stream ends this code's hold on the destination file.
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(outStream);
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(resultStream);
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(fsiResult);
                    }
                }
                finally
                {
                    // The image object is released last, after the objects it produced.
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(fsi);
                }
            }
        }

        public static partial class NativeDiscBurner
        {
            /// <summary>
            /// Declared separately because IsoCreator's import is private to that class.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            private static extern int SHCreateStreamOnFile(string pszFile, uint grfMode, out System.Runtime.InteropServices.ComTypes.IStream ppstm);
        }
    }
}
