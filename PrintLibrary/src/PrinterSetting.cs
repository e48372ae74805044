/*
 * Holds one printer's settings as auto-properties with no logic of their own, so each property
 * holds whatever was last assigned to it. Value properties that are never assigned stay zero or
 * false. String and array properties stay null, and DateTime properties stay DateTime.MinValue.
 * Nothing is validated, so readers must allow for null arrays and strings.
 */
using System;

namespace PrintLibrary
{
    /// <summary>
    /// The settings of one printer, read from its Win32_Printer instance by
    /// PrintJobListMonitor.GetPrinterSettings.
    /// </summary>
    public class PrinterSetting
    {
        /// <summary>
        /// The int and short properties are plain signed fields and nothing here range-checks them,
        /// so any value assigned is kept as given, negative ones included.
        /// </summary>
        public int Attributes { get; set; }
        public short Availability { get; set; }
        /// <summary>
        /// An array property keeps the reference it is given, so changing an element changes it for
        /// every holder of that array; it is null until assigned.
        /// </summary>
        public string[] AvailableJobSheets { get; set; }
        public int AveragePagesPerMinute { get; set; }
        /// <summary>
        /// Capabilities and CapabilityDescriptions are separate arrays, and nothing here keeps
        /// their lengths or their order in step.
        /// </summary>
        public short[] Capabilities { get; set; }
        public string[] CapabilityDescriptions { get; set; }
        public string Caption { get; set; }
        public string[] CharSetsSupported { get; set; }
        public string Comment { get; set; }
        public int ConfigManagerErrorCode { get; set; }
        public bool ConfigManagerUserConfig { get; set; }
        public string CreationClassName { get; set; }
        public short[] CurrentCapabilities { get; set; }
        public string CurrentCharSet { get; set; }
        public short CurrentLanguage { get; set; }
        public string CurrentMimeType { get; set; }
        public string CurrentNaturalLanguage { get; set; }
        public string CurrentPaperType { get; set; }
        /// <summary>
        /// Default is only a flag, and nothing here stops several PrinterSetting objects from all
        /// having it set to true.
        /// </summary>
        public bool Default { get; set; }
        public short[] DefaultCapabilities { get; set; }
        public int DefaultCopies { get; set; }
        public short DefaultLanguage { get; set; }
        public string DefaultMimeType { get; set; }
        public int DefaultNumberUp { get; set; }
        public string DefaultPaperType { get; set; }
        public int DefaultPriority { get; set; }
        public string Description { get; set; }
        public short DetectedErrorState { get; set; }
        public string DeviceID { get; set; }
        public bool Direct { get; set; }
        public string DriverName { get; set; }
        public bool EnableBIDI { get; set; }
        public bool EnableDevQueryPrint { get; set; }
        public bool ErrorCleared { get; set; }
        public string ErrorDescription { get; set; }
        public string[] ErrorInformation { get; set; }
        public short ExtendedDetectedErrorState { get; set; }
        public short ExtendedPrinterStatus { get; set; }
        public bool Hidden { get; set; }
        public int HorizontalResolution { get; set; }
        public int JobCountSinceLastReset { get; set; }
        public bool KeepPrintedJobs { get; set; }
        public short[] LanguagesSupported { get; set; }
        public int LastErrorCode { get; set; }
        public bool Local { get; set; }
        public string Location { get; set; }
        public short MarkingTechnology { get; set; }
        public int MaxCopies { get; set; }
        public int MaxNumberUp { get; set; }
        public int MaxSizeSupported { get; set; }
        public string[] MimeTypesSupported { get; set; }
        /// <summary>
        /// Name is neither required nor checked, so an object that was never filled has a null
        /// Name.
        /// </summary>
        public string Name { get; set; }
        public string[] NaturalLanguagesSupported { get; set; }
        public bool Network { get; set; }
        public short[] PaperSizesSupported { get; set; }
        public string[] PaperTypesAvailable { get; set; }
        public string Parameters { get; set; }
        public string PNPDeviceID { get; set; }
        public string PortName { get; set; }
        public short[] PowerManagementCapabilities { get; set; }
        public bool PowerManagementSupported { get; set; }
        public string[] PrinterPaperNames { get; set; }
        public int PrinterState { get; set; }
        public short PrinterStatus { get; set; }
        public string PrintJobDataType { get; set; }
        public string PrintProcessor { get; set; }
        public int Priority { get; set; }
        public bool Published { get; set; }
        public bool Queued { get; set; }
        public bool RawOnly { get; set; }
        public string SeparatorFile { get; set; }
        public string ServerName { get; set; }
        public bool Shared { get; set; }
        public string ShareName { get; set; }
        public bool SpoolEnabled { get; set; }
        /// <summary>
        /// StartTime, TimeOfLastReset and UntilTime are non-nullable DateTime values, so an unset
        /// one reads as DateTime.MinValue rather than null and can't be told apart from a stored
        /// minimum date.
        /// </summary>
        public DateTime StartTime { get; set; }
        public string Status { get; set; }
        public short StatusInfo { get; set; }
        public string SystemCreationClassName { get; set; }
        public string SystemName { get; set; }
        public DateTime TimeOfLastReset { get; set; }
        public DateTime UntilTime { get; set; }
        public int VerticalResolution { get; set; }
        public bool WorkOffline { get; set; }
    }
}
