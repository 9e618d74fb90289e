using System;

namespace Serialization
{
    /// <summary>
    /// Maps the enums stored in battery files to and from their names. A string that is not exactly
    /// one of the names, including "MAX", parses as MAX.
    /// </summary>
    public static class SerializationManager
    {
        public static BatteryStageType ParseBatteryStageType(string value)
        {
            return ParseName(value, BatteryStageType.MAX);
        }

        public static string ToSerializationString(BatteryStageType type)
        {
            return type.ToString();
        }

        public static InstructionsUIElement.InstructionType ParseInstructionType(string value)
        {
            return ParseName(value, InstructionsUIElement.InstructionType.MAX);
        }

        public static string ToSerializationString(InstructionsUIElement.InstructionType type)
        {
            return type.ToString();
        }

        private static T ParseName<T>(string value, T unknown) where T : struct, Enum
        {
            // Enum.TryParse also accepts numbers, so only an exact name round-trips.
            if (Enum.TryParse(value, out T result) && result.ToString() == value)
            {
                return result;
            }

            return unknown;
        }
    }
}
