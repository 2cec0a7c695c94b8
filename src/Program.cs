using System;
using System.Threading;

namespace ATK3_Tool
{
    /// <summary>
    /// Start of ATK3 Tool: writes a form retrieved from the ATK3 Audio
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Retrieves the form from the IP address and writes what getFieldValue returns for the field
        /// </summary>
        /// <param name="args">IP address, form and field</param>
        /// <returns>0 when written, 1 when the form is not ready, 2 for usage</returns>
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: ATK3_Tool <IP[:port]> <form> <field>");
                return 2;
            }

            ATK3Value value = new ATK3Value(args[1], args[0]);
            for (int i = 0; i < 50 && !value.ReadyForValues; i++)
                Thread.Sleep(100);

            if (!value.ReadyForValues)
            {
                Console.Error.WriteLine("Form " + args[1] + " is not ready from " + args[0]);
                return 1;
            }

            Console.WriteLine(value.getFieldValue(args[2]));
            return 0;
        }
    }
}
