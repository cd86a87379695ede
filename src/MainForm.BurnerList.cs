/*
 * Lists physical optical recorders through the IMAPI2 COM interfaces, using late-bound dynamic
 * calls. Each recorder ID from the disc master is opened in a temporary recorder object. A drive
 * is kept only if it has a mounted volume path and its vendor and product string does not look
 * virtual. Each temporary recorder is released once its check is done.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LanreNia
{
    public partial class MainForm : Form
    {
        

        // ==========================================
        // DIRECT NATIVE COM BURNER ENGINE
        // ==========================================
        public static partial class NativeDiscBurner
        {
            public static List<BurnerDriveInfo> GetPhysicalBurners()
            {
                var results = new List<BurnerDriveInfo>(); try
                {
                    // If IMAPI2 is not registered, an empty list is returned.
                    Type? masterType = Type.GetTypeFromProgID("IMAPI2.MsftDiscMaster2"); if (masterType == null) return results;
                    dynamic master = Activator.CreateInstance(masterType)!;
                    Type? recType = Type.GetTypeFromProgID("IMAPI2.MsftDiscRecorder2");
                    foreach (dynamic uid in master)
                    {
                        string uniqueId = (string)uid;
                        dynamic? tempRec = null;
                        try
                        {
                            tempRec = Activator.CreateInstance(recType!)!;
                            tempRec.InitializeDiscRecorder(uniqueId);
                            string volPath = "";
                            dynamic vols = tempRec.VolumePathNames;
                            if (vols != null && vols.Length > 0) volPath = vols[0];
                            // Drives with no mounted volume path are skipped, and the finally
                            // block still releases the recorder.
                            if (string.IsNullOrEmpty(volPath)) continue;
                            string hwid = ((string?)tempRec.VendorId ?? "") + " " + ((string?)tempRec.ProductId ?? "");
                            hwid = hwid.Trim();
                            // The lookbehind drops names containing RAM unless it is written
                            // DVD-RAM or DVDRAM, so 'X RAMDisk' is skipped while 'X DVD-RAM' is
                            // kept.
                            if (hwid.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0 || hwid.IndexOf("VBOX", StringComparison.OrdinalIgnoreCase) >= 0 || Regex.IsMatch(hwid, "(?<!DVD-?)RAM", RegexOptions.IgnoreCase)) continue;
                            results.Add(new BurnerDriveInfo { UniqueID = uniqueId, DriveLetter = volPath, ProductID = hwid });
                        } catch { }
                        finally { if (tempRec != null) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(tempRec); }
                    }
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(master);
                } catch { }
                // A failure inside one drive skips only that drive, while a failure outside the
                // loop returns whatever was collected so far.
                return results;
            }
        }
    }
}
