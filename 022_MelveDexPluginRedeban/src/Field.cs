/*
 * Holds one message field: its raw bytes (two digit type bytes, a two-byte big-endian length, then
 * the value) and its decoded type, length and text. The three-argument constructor builds outgoing
 * bytes. The parser uses the empty constructor and fills only the properties, leaving FieldBytes
 * null.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelveDex.Plugin.Redeban
{
    internal class Field
    {
        internal byte[] FieldBytes;
        internal short FieldType { get; set; }
        internal short FieldLength { get; set; }
        internal string ValueString { get; set; }
        internal Field()
        {
        }

        internal Field(byte[] fieldBytes)
        {
            FieldBytes = fieldBytes;
        }

        /// <summary>
        /// The type must be set before the value, because AddStringValue picks text or digit
        /// encoding from FieldType. For example, type 40 with length 12 starts 0x34 0x30 0x00 0x0C.
        /// </summary>
        internal Field(short fieldType, short fieldLength, string valueString)
        {
            FieldBytes = new byte[fieldLength + 4];
            AddFieldType(fieldType);
            AddFieldLength(fieldLength);
            AddStringValue(valueString, fieldLength);
        }

        internal void AddFieldType(short fieldType)
        {
            ByteHandler.AddShortToByteArray(fieldType, ref FieldBytes, 2, "3", 0);
            FieldType = fieldType;
        }

        internal void AddFieldLength(short fieldLength)
        {
            ByteHandler.AddHexStringToByteArray(fieldLength.ToString("X4"), ref FieldBytes, 2);
            FieldLength = fieldLength;
        }

        internal void AddStringValue(string valueString, int fieldLength)
        {
            // Text values are left-aligned and space-padded. Other values are right-aligned
            // digits, left-filled with 0x30.
            if(RedebanField.textFields.Any(x => x == FieldType))
            {
                ByteHandler.AddASCIIStringToByteArray(valueString, ref FieldBytes, (short)fieldLength);
            }
            else
            {
                ByteHandler.AddNumericStringToByteArray(valueString, ref FieldBytes, (short)fieldLength, "3", 4);
            }
            ValueString = valueString;
        }

        internal List<byte> GetFieldByteList()
        {
            return FieldBytes.ToList();
        }
    }
}
