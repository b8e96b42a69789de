/*
 * Reads a start and an end date from the first two arguments into a DateRange and prints each end,
 * or "open" where the range reports that end as null. Each later argument is then reported as not
 * a date, inside, before or after the range. Last, it prints Consts.FileExtensions beside
 * Consts.MimeTypes, pairing the two arrays by index. The exit code is 1 when there are too few
 * arguments and 0 otherwise.
 */
using System;

namespace TalveBex.DNN.Modules.UserExport
{
    /// <summary>
    /// Places dates against a DateRange read from the command line, and lists the export formats
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Three arguments are needed: the two range ends and at least one date to place.
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: START END DATE [DATE ...] (a blank or unreadable START or END leaves that end open)");
                return 1;
            }

            var range = new DateRange(args[0], args[1]);
            Console.WriteLine("Range: {0} to {1}",
                range.StartDateIsNull ? "open" : range.StartDate.ToString("yyyy-MM-dd"),
                range.EndDateIsNull ? "open" : range.EndDate.ToString("yyyy-MM-dd"));

            // Starts at index 2 because indexes 0 and 1 were the range ends.
            for (int i = 2; i < args.Length; i++)
            {
                DateTime date;
                // A date outside the range falls through to CompareTo, where a negative result
                // means it lies before the range.
                if (!DateTime.TryParse(args[i], out date))
                    Console.WriteLine("{0}: not a date", args[i]);
                else if (range.InRange(date))
                    Console.WriteLine("{0}: inside", args[i]);
                else
                    Console.WriteLine("{0}: {1}", args[i], range.CompareTo(date) < 0 ? "before" : "after");
            }

            Console.WriteLine("Export formats:");
            // The bound comes from FileExtensions alone, so MimeTypes must be at least as long for
            // the same index to be read from it.
            for (int i = 0; i < Consts.FileExtensions.Length; i++)
                Console.WriteLine("  .{0}  {1}", Consts.FileExtensions[i], Consts.MimeTypes[i]);
            return 0;
        }
    }
}
