/*
 * Defines the numeric codes used across the core library: embedded GPS, antenna and alarm states,
 * bus and vehicle status, frame types and subtypes, duty, text-message, acknowledgement, event and
 * log codes. Members marked Flags are meant to be combined bitwise.
 */
using System;

namespace SyroLio.Core.Pcl
{
    #region EmbeddedInfo

    /// <summary>
    /// Etat de l'antenne
    /// </summary>
    public enum AntennaState : int
    {
        OK = 0,
        /// <summary>
        /// The failure values are single bits (4 and 8), and Unknown sits at 0xFF, outside them.
        /// </summary>
        ShortCircuit = 4,
        NotConnected = 8,
        Unknown = 0xFF,
    }

    /// <summary>
    /// Etat recepteur GPS
    /// </summary>
    public enum GPSState : int
    {
        SearchingSat = 0,
        /// <summary>
        /// States sit in the top two bits of a byte; Mode3D, 0xC0, equals the BadGeometry and
        /// Mode2D bits together.
        /// </summary>
        BadGeometry = 0x40,
        Mode2D = 0x80,
        Mode3D = 0xC0,
        Unknown = 0xFF,
    }

    /// <summary>
    /// Nb Satellites/2 - 1 
    /// </summary>
    public enum GPSSatellites : int
    {
        Satellites_1 = 0,
        Satellites_2 = 1,
        Satellites_3 = 2,
        Satellites_4 = 3,
        Unknown = 0xFF,
    }

    public enum AlarmState : int
    {
        /// <summary>
        /// Values increase in the order listed, from free at 0 to end at 0x80.
        /// </summary>
        AlarmeFree = 0,
        AlarmeStartCall = 0x20,
        AlarmeAckTrame = 0x50,
        AlarmeMaintient = 0x60,
        AlarmeEnd = 0x80,
    }

    public enum AlarmValue
    {
        DistressAlarm = 0,
        /// <summary>
        /// Alarm1 to Alarm6 take the implicit values 1 to 6 after DistressAlarm's 0; UndefAlarm
        /// jumps to 0x0F, which is 15.
        /// </summary>
        Alarm1,
        Alarm2,
        Alarm3,
        Alarm4,
        Alarm5,
        Alarm6,
        UndefAlarm = 0x0F
    }

    public enum AlarmSeverity
    {
        /// <summary>
        /// Lower numbers are more severe, from Distress at 1 to Information at 4; 0 means
        /// undefined.
        /// </summary>
        Undefined = 0,
        Distress = 1,
        Urgent = 2,
        Warning = 3,
        Information = 4
    }
    #endregion

    public enum BusStatus : int
    {
        Connected = 0x00,
        HasBeenConnected = 0x01,
        OnDuty = 0x02,
        /// <summary>
        /// Disconnected is 0x63, which is 99, well apart from the three low connected-state codes.
        /// </summary>
        Disconnected = 0x63
    }

    public enum VehicleType : int
    {
        Standard = 0x00,
        Articulate = 0x01,
        Trolley = 0x02,
        Tramway = 0x03,
        Minibus = 0x04,
        Service = 0x05,
        Boat = 0x06,
        Midibus = 0x07,
    }
    
    public enum FrameSubtypes : int
    {
        /// <summary>
        /// Many names share a number, such as REBOOT and DUTY_ON_REGULAR at 0x72, so a value's
        /// meaning depends on the FrameTypes it comes with, and ToString may report any of its
        /// names.
        /// </summary>
        REBOOT = 0x72,
        INFO_TIME = 0x69,
        UPGRADE = 0x75,
        DUTY_EMBEDDED_REINIT = 0x64,
        ALARM_EMBEDDED_REINIT = 0x61,
        UNDEF = 0x20,
        DUTY_OFF = 0x6F,
        DUTY_ON_DRIVER_CHANGE = 0x64,
        DUTY_ON_REGULAR = 0x72,
        DUTY_ON_EXTRA = 0x65,
        DUTY_OFF_EXTRA = 0x78,
        DUTY_TRIP_START = 0x74,
        STOP_ENTRY = 0x65,
        STOP_EXIT = 0x78,
        MESSAGE_TEXT_INFORMATION = 0x69,
        MESSAGE_TEXT_INSTRUCTION = 0x61,
        MESSAGE_TEXT_ANNONCE = 0x6E,
        TRAFFICLIGHT_ENTRY = 0x63,
        TRAFFICLIGHT_CHECKPOINT = 0x64,
        TRAFFICLIGHT_EXIT = 0x65,
        TRAFFICLIGHT_ACK = 0x61,
        DEVIATION_TRIP = 0x74
    }

    public enum FrameTypes : int
    {
        /// <summary>
        /// Unlike the subtypes, every frame type has a distinct value; TRAFFICLIGHT, 0x46, is the
        /// type EciFrameHelper names specially.
        /// </summary>
        POSITION = 0x50,
        POSITION_V2 = 0x70,
        POSITION_V3 = 0x47,
        DEVIATION = 0x44, //message ANY -> {EmbeddedSystem, BusDisplay}
        ACK_GPTRANS = 0x41, //utilisé par biel transfert
        DELAY = 0x52,
        UTILS = 0x55, //debug embedded/tests création reboot/uptade/...
        EMB_LOG = 0x5A,
        TRAFFICLIGHT = 0x46,
        KEEPALIVE = 0x4B,
        PS_REQUEST = 0x51,
        PASSENGERCOUNT = 0x43,
        UNDEF = 0x20,
        MESSAGE = 0x6D,
        BUS_DUTY = 0x62,
        TEXT_MESSAGE = 0x74,
        ACK = 0x61,
    }

    [Flags]
    public enum DutyResult
    {
        /// <summary>
        /// Success is 0, meaning no failure bit; failures combine by OR, so InvalidBus with
        /// InvalidDriver gives 5. UnknownError, 0xFFFF, contains every failure bit.
        /// </summary>
        Success = 0,
        InvalidBus = 1,
        InvalidBlock = 2,
        InvalidDriver = 4,
        BlockAlreadyAssigned = 8,
        InvalidDataVersion = 16,
        BusAlreadyAssigned = 32,
        DriverAlreadyAssigned = 64,
        SystemError = 128,
        UnknownError = 0xFFFF,
    }

    public enum TextMessageType
    {
        None = 0,
        Instruction = 1,
        Information = 2,
        Annonce = 3,
    }

    [Flags]
    public enum TextMessageTarget
    {
        None = 0,
        DriverConsole = 1,
        PassengerScreen = 2,
        PassengerSound = 4,
    }

    [Flags]
    public enum TextMessageFilterGroup
    {
        /// <summary>
        /// No member is 0; Undef sits at 0x100, apart from the four low bits the other groups use.
        /// </summary>
        WithCurrentLine = 1,//"Ligne courante"
        WithCurrentTrip = 2,//"Voyage courant",
        OnDuty = 4, // "Prise de Service",
        Connected = 8, //"Connecté",
        Undef = 0x100,
    }

    public enum TextMessageAck
    {
        SoftwareAck = 1,
        DriverAck = 2,
        Unknown = 0xF,
    }

    public enum AckTextMessageType
    {
        Software = 0,
        Driver = 1,
    }

    public enum AckType : int
    {
        /// <summary>
        /// TrafficLight shares 0x46 with FrameTypes.TRAFFICLIGHT; the alarm acknowledgements step
        /// by 0x10 from 0x30 to 0x50.
        /// </summary>
        AlarmeRx = 0x30,
        AlarmeCtrl = 0x40,
        AlarmeEnd = 0x50,
        BusDuty = 0x85,
        TrafficLight = 0x46,
        KeepAlive = 0x0C,
        Unknown = 0xFF,
    }

    public enum AckAlarmType : int
    {
        ReceivedAlarm = 0,
        ControledAlarm = 1,
        EndedAlarm = 2,
    }

    /// <summary>
    /// Pairs a severity number with its label, the same two values AlarmStruct carries as
    /// AlarmSeverity and AlarmLabel.
    /// </summary>
    public struct GenericAlarm
    {
        public int Severity;
        public string Label;
    }

    public enum LogLevel : byte
    {
        /// <summary>
        /// Stored in a byte, the levels rise from debug at 0 to fatal at 4.
        /// </summary>
        ECI_ssTYPE_LOG_DEBUG=0,
        ECI_ssTYPE_LOG_INFO,
        ECI_ssTYPE_LOG_WARNING,
        ECI_ssTYPE_LOG_ERROR,
        ECI_ssTYPE_LOG_FATAL
    }

    public enum DelayType
    {
        None = 0,
        Normal = 1,
        High
    }

    /// <summary>
    /// Type d'écoute des ACK sur les messages Texte des bus
    /// </summary>
    public enum ReceptionAckFilter
    {
        All = 0,
        Received = 1,
        NotReceived,
    }

    [Flags]
    public enum DutyOption : byte
    {
        /// <summary>
        /// Byte-sized flags: Normal, 0, means no option, and options combine, so School with Forced
        /// is 0x05.
        /// </summary>
        Normal = 0,
        School = 0x01,
        Extention = 0x02,
        Forced = 0x04,
        System = 0x08,
    }

    public enum DutyAction
    {
        /// <summary>
        /// Values run from 0 to 3 in the listed order, with the forced actions before the
        /// time-outs.
        /// </summary>
        ForceDutyOn=0,
        ForceDutyOff,
        TimeOutDutyOn,
        TimeOutDutyOff,
    }

    public enum PositionEvent
    {
        /// <summary>
        /// Values are not contiguous: 2, 3 and 6 have no name.
        /// </summary>
        None = 0,
        StopExit =1,
        StopEntry = 4,
        AtTerminus = 5,
        AtDeparture = 7,
    }

    /// <summary>
    /// Source de l'Evénement
    /// </summary>
    public enum EventSource
    {
        EmbeddedSystem = 1,
        BusBroker = 2,
        BusServer = 3,
        Motion = 4,
        VehicleTripMapping = 5,
        BielTransfer = 6,
        AutoBlockAssignment = 7,
        PIVK_Realtime = 8,
        TrafficLightManager = 9,
        SmartPhoneBridge = 10,
        BusTerminal = 11,
    };

    /// <summary>
    /// Type d'événement
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Numbering starts at 1, so Message is 2 and System is 7, and the default value 0 names no
        /// member.
        /// </summary>
        Information = 1,
        Message,
        Delay,
        Alarm,
        Trip,
        Duty,
        System,
    }

    /// <summary>
    /// Sévérité de l'évênement
    /// </summary>
    public enum EventSeverity
    {
        /// <summary>
        /// Numbered 1 to 5 in the listed order, from Action to High.
        /// </summary>
        Action = 1,
        Info,
        Low,
        Medium,
        High,
    }

    /// <summary>
    /// Taux de remplissage d'un bus
    /// </summary>
    public enum BusCapacityEnum
    {
        /// <summary>
        /// Implicit values run from Free at 0 to StopDrop at 4, in the listed order.
        /// </summary>
        Free,
        Medium,
        Full,
        Overload,
        StopDrop,
    }

    /// <summary>
    /// Type d'entrée/sortie d'un arrêt GTFS
    /// </summary>
    public enum StopSituation 
    {
        Entry = 0,
        Exit,
    }
}
