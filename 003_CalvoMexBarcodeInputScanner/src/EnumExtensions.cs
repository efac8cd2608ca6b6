/*
 * Converts between the scanner enums and their integer values by boxing and unboxing through
 * object, and expands a flags value into its individual members. The typed ToValue and To...Enum
 * pairs all delegate to the two private generic helpers, which do no range checks. An integer with
 * no matching enum member still converts, as an undefined value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalvoMex.BarcodeInput.Scanner
{
    internal static class EnumExtensions
    {
        #region ScannerCommand

        public static ScannerCommand ToScannerCommandEnum(this int scannerCommandValue)
        {
            return ToEnum<int, ScannerCommand>(scannerCommandValue);
        }

        public static int ToValue(this ScannerCommand scannerCommand)
        {
            return ToValue<ScannerCommand, int>(scannerCommand);
        }

        #endregion

        #region Status

        public static ScannerStatus ToStatusEnum(this int statusValue)
        {
            return ToEnum<int, ScannerStatus>(statusValue);
        }

        public static int ToValue(this ScannerStatus status)
        {
            return ToValue<ScannerStatus, int>(status);
        }

        #endregion

        #region Application

        public static Application ToApplicationEnum(this int applicationValue)
        {
            return ToEnum<int, Application>(applicationValue);
        }

        public static int ToValue(this Application application)
        {
            return ToValue<Application, int>(application);
        }

        #endregion

        #region Reflection Helpers

        /// <summary>
        /// Convert the list of set flags of a Type back into an IEnumerable of that Type
        /// </summary>
        /// <typeparam name="TEnum">The enum type (with flags attribute) to convert the flags to</typeparam>
        /// <param name="value">The set flags of type Enum</param>
        public static IEnumerable<TEnum> GetFlags<TEnum>(this Enum value)
            where TEnum : struct, IComparable, IFormattable, IConvertible

        {
            // HasFlag is true when all bits of a member are set, so a zero-valued member always
            // matches and so does any composite member fully covered by the value. Cast<TEnum>
            // then unboxes each member, which works only when TEnum is the enum's own type or its
            // underlying type.
            return
                Enum.GetValues(value.GetType()).OfType<Enum>().Where(value.HasFlag).Cast<TEnum>();
        }

        private static TEnum ToEnum<TValue, TEnum>(this TValue value)
            where TValue : struct, IComparable, IFormattable, IConvertible, IComparable<TValue>, IEquatable<TValue>
            where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            // An unbox, not a numeric conversion. An int converts into an enum whose underlying
            // type is int, but any other mismatch, such as int into a long-based enum, throws
            // InvalidCastException.
            return (TEnum)((object)value);
        }

        private static TValue ToValue<TEnum, TValue>(this TEnum enumValue)
            where TEnum : struct, IComparable, IFormattable, IConvertible
            where TValue : struct, IComparable, IFormattable, IConvertible, IComparable<TValue>, IEquatable<TValue>
        {
            // The same unbox in reverse, so TValue must be the enum's underlying type.
            return (TValue)((object)enumValue);
        }

        #endregion
    }
}
