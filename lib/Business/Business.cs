/*
 * Static fields hold start-up choices, the vehicle label mode and the printed smart card mask
 * length; a driver carries only a Guid ID.
 */
using System;

namespace Business
{
    public enum VehicleLabelMode { FleetNumber, Registration }

    public class Driver
    {
        public Guid ID { get; set; }
    }

    public static class Vehicle
    {
        public static VehicleLabelMode LabelMode;
    }
}

namespace Business.Helpers
{
    public static class SmartCardIdentifierFormatter
    {
        public static int SmartCardIdentifierPrintedMaskLength;
    }
}
