/*
 * Models a verification entry of a transaction: a prompt text, a value of any type, its DataType
 * and VerificationType, and a list of accepted values. Each accepted value is a numeric code with
 * display text. AcceptedValue prints its Value under the label Key, so new AcceptedValue(1, "Yes")
 * logs as [AcceptedValue: Key=1; DisplayText=Yes].
 */
using System.Collections.Generic;
using System.Linq;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Domain.EFT
{
    public class AcceptedValue
    {
        public int Value { get; set; }
        public string DisplayText { get; set; }

        public AcceptedValue(int value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }
        
        public override string ToString()
        {
            return "[AcceptedValue: " + 
                   $"Key={Value}; " +
                   $"DisplayText={DisplayText}]";
        }
        
        public string PrettyPrint()
        {
            return "[AcceptedValue: \n" + 
                   $"   Key={Value}; \n" +
                   $"   DisplayText={DisplayText}]";
        }
    }

    public class Verification
    {
        public string DisplayText { get; set; }
        /// <summary>
        /// Value is typed object and starts as an empty string, and its printed form comes from its
        /// runtime type, so a boxed int 5 prints as 5.
        /// </summary>
        public object Value { get; set; }
        public DataType DataType { get; set; }
        public VerificationType VerificationType { get; set; }
        public List<AcceptedValue> AcceptedValues { get; set; }

        public Verification()
        {
            DisplayText = string.Empty;
            Value = string.Empty;
            DataType = DataType.Unknown;
            VerificationType = VerificationType.Unknown;
            AcceptedValues = new List<AcceptedValue>();
        }
        
        /// <summary>
        /// A null AcceptedValues prints as empty. Each entry prints through AcceptedValue.ToString,
        /// joined by commas, and PrettyPrint does the same.
        /// </summary>
        public override string ToString()
        {
            return $"[Verification: " +
                   $"DisplayText={DisplayText}; " +
                   $"Value={Value}; " +
                   $"DataType={DataType}; " +
                   $"AcceptedValues ={string.Join(",", AcceptedValues ?? new List<AcceptedValue>())}; " +
                   $"VerificationType={VerificationType}]";
        }
        
        public string PrettyPrint()
        {
            return $"[Verification: \n" +
                   $"   DisplayText={DisplayText}; \n" +
                   $"   Value={Value}; \n" +
                   $"   DataType={DataType}; \n" +
                   $"   AcceptedValues ={string.Join(",", AcceptedValues ?? new List<AcceptedValue>())}; \n" +
                   $"   VerificationType={VerificationType}]";
        }
    }
}
