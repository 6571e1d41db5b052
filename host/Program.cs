// The start: builds what the boot scene would hold and runs the game's frames on the engine stand-in.
namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
