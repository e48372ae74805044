using System;
using System.Runtime.InteropServices;

namespace PrintLibrary
{
    /// <summary>
    /// Opens a printer and asks the spooler for its job change notifications. PrinterHandle stays
    /// IntPtr.Zero when the printer cannot be opened.
    /// </summary>
    public class PrinterHandles
    {
        public IntPtr PrinterHandle { get; private set; }

        public IntPtr ChangeHandle { get; private set; }

        public PrinterHandles(string printerName)
        {
            IntPtr handle;
            if (OpenPrinter(printerName, out handle, IntPtr.Zero))
            {
                PrinterHandle = handle;
                ChangeHandle = FindFirstPrinterChangeNotification(handle,
                    PrintJobListMonitor.PRINTER_CHANGE_ADD_JOB | PrintJobListMonitor.PRINTER_CHANGE_SET_JOB
                    | PrintJobListMonitor.PRINTER_CHANGE_DELETE_JOB | PrintJobListMonitor.PRINTER_CHANGE_WRITE_JOB,
                    0, new PRINTER_NOTIFY_OPTIONS());
            }
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern IntPtr FindFirstPrinterChangeNotification(IntPtr hPrinter, int fdwFilter, int fdwOptions, [In] PRINTER_NOTIFY_OPTIONS pPrinterNotifyOptions);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool FindNextPrinterChangeNotification(IntPtr hChange, out int pdwChange, [In] PRINTER_NOTIFY_OPTIONS pPrinterNotifyOptions, out IntPtr ppPrinterNotifyInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool FreePrinterNotifyInfo(IntPtr pPrinterNotifyInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(long hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(int hPrinter);
    }

    /// <summary>
    /// Asks for the job notification type with its STATUS, TOTAL_PAGES, PAGES_PRINTED and DEVMODE
    /// fields. The defaults make a whole request.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class PRINTER_NOTIFY_OPTIONS
    {
        public uint Version = 2;
        public uint Flags;
        public uint Count = 1;
        public IntPtr pTypes = JobNotifyType;

        /// <summary>
        /// One PRINTER_NOTIFY_OPTIONS_TYPE for JOB_NOTIFY_TYPE and its field list, made once and
        /// shared by every request.
        /// </summary>
        private static readonly IntPtr JobNotifyType = CreateJobNotifyType();

        private static IntPtr CreateJobNotifyType()
        {
            ushort[] fields =
            {
                PrintJobListMonitor.JOB_NOTIFY_FIELD_STATUS, PrintJobListMonitor.JOB_NOTIFY_FIELD_TOTAL_PAGES,
                PrintJobListMonitor.JOB_NOTIFY_FIELD_PAGES_PRINTED, PrintJobListMonitor.JOB_NOTIFY_FIELD_DEVMODE
            };
            IntPtr pFields = Marshal.AllocHGlobal(fields.Length * sizeof(ushort));
            for (int i = 0; i < fields.Length; i++)
                Marshal.WriteInt16(pFields, i * sizeof(ushort), (short)fields[i]);

            PRINTER_NOTIFY_OPTIONS_TYPE type = new PRINTER_NOTIFY_OPTIONS_TYPE { Type = PrintJobListMonitor.JOB_NOTIFY_TYPE, Count = (uint)fields.Length, pFields = pFields };
            IntPtr pType = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PRINTER_NOTIFY_OPTIONS_TYPE)));
            Marshal.StructureToPtr(type, pType, false);
            return pType;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PRINTER_NOTIFY_OPTIONS_TYPE
        {
            public ushort Type;
            public ushort Reserved0;
            public uint Reserved1;
            public uint Reserved2;
            public uint Count;
            public IntPtr pFields;
        }
    }

    /// <summary>
    /// Header of the buffer that FindNextPrinterChangeNotification returns; Count entries start
    /// at aData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PRINTER_NOTIFY_INFO
    {
        public uint Version;
        public uint Flags;
        public uint Count;
        public PRINTER_NOTIFY_INFO_DATA aData;
    }

    /// <summary>
    /// One notification entry, laid out as the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PRINTER_NOTIFY_INFO_DATA
    {
        public ushort Type;
        public ushort Field;
        public uint Reserved;
        public uint Id;
        public NOTIFY_DATA NotifyData;
    }

    /// <summary>
    /// The NotifyData union, read as its Data member.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NOTIFY_DATA
    {
        public NOTIFY_DATA_BUFFER Data;
    }

    /// <summary>
    /// A number in cbBuf, or a buffer of cbBuf bytes at pBuf.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NOTIFY_DATA_BUFFER
    {
        public uint cbBuf;
        public IntPtr pBuf;
    }

    /// <summary>
    /// The Unicode DEVMODEW, with the printer members of its first union.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEVMODE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public ushort dmSpecVersion;
        public ushort dmDriverVersion;
        public ushort dmSize;
        public ushort dmDriverExtra;
        public uint dmFields;
        public short dmOrientation;
        public short dmPaperSize;
        public short dmPaperLength;
        public short dmPaperWidth;
        public short dmScale;
        public short dmCopies;
        public short dmDefaultSource;
        public short dmPrintQuality;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public ushort dmLogPixels;
        public uint dmBitsPerPel;
        public uint dmPelsWidth;
        public uint dmPelsHeight;
        public uint dmNup;
        public uint dmDisplayFrequency;
        public uint dmICMMethod;
        public uint dmICMIntent;
        public uint dmMediaType;
        public uint dmDitherType;
        public uint dmReserved1;
        public uint dmReserved2;
        public uint dmPanningWidth;
        public uint dmPanningHeight;
    }
}
