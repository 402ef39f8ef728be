using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The Still Image stand-in's scanners for every test: two of them.</summary>
    static class Scanners
    {
        public const string First = "Test Scanner 1";
        public const string Second = "Test Scanner 2";

        public static void Install()
        {
            string dir = Path.GetDirectoryName(typeof(NativeMethods).Assembly.Location);
            File.WriteAllLines(Path.Combine(dir, "sti-scanners.txt"), new[] { First, Second });
        }
    }
}
