/*
 * Wraps a native DLL whose exports exchange integers and byte buffers by command number and read
 * or write paged app settings. Byte arrays are passed as a ref to element 0, so the native side
 * gets the array's start. The settings and extended-package wrappers catch any exception,
 * including a missing DLL, and return 0 or a zero-filled buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace RunAutoInstall
{
    internal class DCHU
    {
        

        [DllImport("InsydeDCHU.dll", EntryPoint = "GetDCHU_Data_Integer")]
        private static extern int GetDCHU_Data_Integer(Int32 command, ref int data);

        [DllImport("InsydeDCHU.dll", EntryPoint = "SetDCHU_Data")]
        private static extern int SetDCHU_Data(Int32 command, byte[] buffer);

        [DllImport("InsydeDCHU.dll", EntryPoint = "GetDCHU_Data_Buffer")]
        private  static extern int GetDCHU_Data_Buffer(int command, ref byte buffer);

        [DllImport("InsydeDCHU.dll", EntryPoint = "ReadAppSettings")]
        public static extern int ReadAppSettings(int page, int offset, int length, ref byte buffer);

        [DllImport("InsydeDCHU.dll", EntryPoint = "WriteAppSettings")]
        public static extern int WriteAppSettings(int page, int offset, int length, ref byte buffer);

        [DllImport("InsydeDCHU.dll", EntryPoint = "SetDCHU_DataEx")]
        public static extern int SetDCHU_DataEx(int command, byte[] buffer, int length, ref byte OutputBuffer);

        public static int GetDCHU_Data(int command, ref int data)
        {
            return GetDCHU_Data_Integer(command, ref data);
        }

        /// <summary>
        /// The same string gives both the command number and the first byte of a 256-byte buffer,
        /// so it must parse as an integer from 0 to 255 or Convert throws; "5" sends command 5 with
        /// buffer[0] = 5.
        /// </summary>
        public static int SetDCHU_Data(string strData)
        {
            Int32 _cmd = Convert.ToInt32(strData);

            byte[] OutputBuffer = new byte[256];
            OutputBuffer[0] = Convert.ToByte(strData);

            return SetDCHU_Data(_cmd, OutputBuffer);
        }

        public static int GetDCHU_Data(int command, ref byte buffer)
        {
                return GetDCHU_Data_Buffer(command, ref buffer);
        }

        /// <summary>
        /// The native status code is dropped; data starts at 0, so a call that writes nothing
        /// yields 0.
        /// </summary>
        public static int GetWMI(int command)
        {
            int data = 0;
            DCHU.GetDCHU_Data_Integer(command, ref data);
            return data;
        }
        /// <summary>
        /// An empty array makes buffer[0] throw, and the catch turns that into a 0 return, as for
        /// any failed native call.
        /// </summary>
        public static int WriteAppSettings(int page, int offset, int length, byte[] buffer)
        {
            try
            {
                return WriteAppSettings(page, offset, length, ref buffer[0]);

            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Failures are swallowed, so the caller always gets an array of the requested length, left
        /// zero-filled if nothing was read.
        /// </summary>
        public static byte[] ReadAppSettings(int page, int offset, int length)
        {
            byte[] buffer = new byte[length];
            try
            {
                ReadAppSettings(page, offset, length, ref buffer[0]);
            }
            catch
            {

            }
            return buffer;
        }
        /// <summary>
        /// The length is always 256, so both arrays need at least 256 bytes; Init_WMI passes two
        /// such arrays.
        /// </summary>
        public static int SetWMIPackageEx(int command, byte[] buffer, ref byte[] o_buffer)
        {
            int s32Result = 0;
            try
            {
                s32Result = SetDCHU_DataEx(command, buffer, 256, ref o_buffer[0]);
            }
            catch
            {
                return 0;
            }
            return s32Result;
        }
    }
}
