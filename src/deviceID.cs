using System;
using System.Text;
using System.Runtime.InteropServices;

namespace VIO
{
    /// <summary>
    /// pocketpcのデバイスIDを取る。
    /// </summary>
    public class DeviceID
    {
        /// <summary>
        /// Holds the ID for the process once one has been read; later calls return it without a
        /// native call.
        /// </summary>
        static String s_UniqueDeviceID = null;

        /// <summary>
        /// Reads the SHA1-hashed Unique Device ID Value.  This value can be used with referencing against web service users.
        /// </summary>
        /// <returns></returns>        
        public static String GetUniqueDeviceID()
        {
            // If the native call reports zero bytes, this stays null, null is returned, and the
            // next call tries again.
            if (String.IsNullOrEmpty(s_UniqueDeviceID))
            {
                // Retrieve the application Data
                String MyAppString = "MyAppString";

                // These bytes are combined with the device ID, so a different string gives a
                // different ID on the same device.
                Byte[] cAppData = System.Text.Encoding.ASCII.GetBytes(MyAppString);
                Int32 cbAppData = cAppData.Length;
                // In-out byte count: passes in the 20-byte buffer size and receives the number of
                // bytes written.
                UInt32 cbDeviceIDOutput = 20;
                Byte[] deviceIDOutput = new Byte[20];
                GetDeviceUniqueID(cAppData, cbAppData, 1, deviceIDOutput, ref cbDeviceIDOutput);
                // Success is judged by the returned byte count; the call's return value is not
                // read.
                if (cbDeviceIDOutput > 0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // All 20 bytes become two lowercase hex digits each, giving a 40-character
                    // string.
                    for (int i = 0; i < deviceIDOutput.Length; i++)
                        sb.Append(String.Format("{0:x2}", deviceIDOutput[i]));
                    s_UniqueDeviceID = sb.ToString();
                }
            }
            return s_UniqueDeviceID;
        }
        /// <summary>
        /// Pinvoke setup - Reads a Unique Device ID that is created by OR'ing the device ID with the specified application data and writes the 20-byte device ID to the specified buffer.
        /// </summary>
        /// <param name="appdata">A pointer to a buffer that contains the unique application data.</param>
        /// <param name="cbApplictionData">The count, in bytes, of the application data.</param>
        /// <param name="dwDeviceIDVersion">Specifies a value indicating the device ID version.</param>
        /// <param name="deviceIDOuput">A pointer to a block of memory in which to return the device ID.</param>
        /// <param name="pcbDeviceIDOutput">A pointer to a count, in bytes, of the size of the deviceIDOuput buffer.</param>
        /// <returns>0 if successful. Non-zero otherwise.</returns>
        [DllImport("coredll.dll")]
        private static extern Int32 GetDeviceUniqueID(
          [In, Out] byte[] appdata,
          Int32 cbApplictionData,
          Int32 dwDeviceIDVersion,
          [In, Out] byte[] deviceIDOuput,
          ref UInt32 pcbDeviceIDOutput);

    }
}
