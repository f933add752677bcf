/*
 * Plain data holder for one department's name, tax rate, currency, sell limit, default price and
 * unit name, serialized to JSON by ResponseHandler.ProcessProperties.
 */
using System;
using MelveDex.Domain;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication.Objects
{
    class SybenoTurkeyDepartment
    {
        public String Name { get; set; }
        public SybenoTurkeyTaxRate TaxRate { get; set; }
        public CurrencyCode Currency { get; set; }
        public Int32 SellLimit { get; set; }
        public Int32 DefaultPrice { get; set; }
        public String UnitType { get; set; }
    }
}
