/*
 * Holds the lines of one Z report section and compares sections by content, so
 * ProcessReportResponse can drop repeated sections with Distinct.
 */
using System.Collections.Generic;
using System.Linq;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Alreza
{
    internal class ReportReceiptSection
    {
        public List<ReceiptLine> Lines { get; set; } = new List<ReceiptLine>();

        public override bool Equals(object obj)
        {
            // Sections match only if they have the same number of lines and each pair at the same
            // position agrees on text, size and weight.
            if (!(obj is ReportReceiptSection section))
                return false;

            if (section.Lines.Count != Lines.Count)
                return false;

            for (var index = 0; index < Lines.Count; index++)
            {
                var sectionLine = section.Lines[index];
                var thisLine = Lines[index];
                if (sectionLine.Line != thisLine.Line
                    || sectionLine.TextSize != thisLine.TextSize
                    || sectionLine.TextWeight != thisLine.TextWeight)
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Starts at 23 and folds in each line's hash by multiplying by 23.
            return Lines.Aggregate(23, (current, line) => current * 23 + line?.GetHashCode() ?? 0) * 23;
        }
    }
}
