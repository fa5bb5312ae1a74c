namespace TalviMex.Tests
{
    /// <summary>
    /// Runs the program's start once for all tests.
    /// </summary>
    static class Started
    {
        static Started() { Program.Start(); }

        public static void Ensure() { }
    }
}
