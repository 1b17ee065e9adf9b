using System;
using WDUtilities;
using WDUtilities.Converters;

namespace Example
{
    /// <summary>
    /// Prints the size string of a byte count, then the sorted sub-folders of a folder.
    /// Usage: mono Example.exe BYTES FOLDER
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(SizeConverter.BytesToString(long.Parse(args[0])));
            foreach (Folder folder in new Folder(args[1], null).ItemSource)
            {
                Console.WriteLine(folder.Name);
            }
        }
    }
}
