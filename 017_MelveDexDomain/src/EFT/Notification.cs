/*
 * Holds a main display text, two detail texts and an entry method; the strings start empty and the
 * method starts as Unknown. ToString puts all the fields on one line, and PrettyPrint puts each
 * field on its own indented line for logs.
 */
using System;

namespace MelveDex.Domain.EFT
{
    public class Notification
    {
        public String DisplayText { get; set; }
        public String DisplayTextDetails1 { get; set; }
        public String DisplayTextDetails2 { get; set; }
        public EntryMethod EntryMethod { get; set; }

        public Notification()
        {
            DisplayText = String.Empty;
            DisplayTextDetails1 = String.Empty;
            DisplayTextDetails2 = String.Empty;
            EntryMethod = EntryMethod.Unknown;
       }

        public override string ToString ()
        {
            return $"[Notification: DisplayText={DisplayText}; DisplayTextDetails1={DisplayTextDetails1}; DisplayTextDetails2={DisplayTextDetails2}; " +
                $"EntryMethod={EntryMethod}]";
        }

        public string PrettyPrint()
        {
            return $"[Notification: \n   DisplayText={DisplayText}; \n   DisplayTextDetails1={DisplayTextDetails1}; " +
                $"\n   DisplayTextDetails2={DisplayTextDetails2}; \n" +
                $"   EntryMethod={EntryMethod}]";
        }
    }
}
