/*
 * Describes the terminal's hardware; each enum's zero value is Unknown, so a new HwInfo reads as
 * unknown until it is filled.
 */
namespace Interfaces.Device
{
    public enum CpuBoardKind { Unknown, Em9200 }

    public enum IOPSUVersion { Unknown, V1, V2 }

    public enum PowerControlKind { Unknown, ThroughIopsuRegister }

    public enum OsVersion { Unknown, EmbeddedV6 }

    public enum HwKind { Unknown, Fixed, Handheld }

    public class HwInfo
    {
        public CpuBoardKind CpuBoard { get; set; }
        public IOPSUVersion Iopsu { get; set; }
        public PowerControlKind PowerControl { get; set; }
        public bool IsHandheld { get; set; }
        public OsVersion Os { get; set; }

        public HwKind GetHwKind()
        {
            // An unknown board makes the kind Unknown whatever IsHandheld says. The kind's name
            // becomes the settings suffix, such as _Handheld.
            if (CpuBoard == CpuBoardKind.Unknown)
                return HwKind.Unknown;
            return IsHandheld ? HwKind.Handheld : HwKind.Fixed;
        }
    }
}
