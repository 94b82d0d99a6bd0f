// The stand-in phone's entry point: the shell reads its commands from standard input.
namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            new Phone(System.Console.In, System.Console.Out).Run();
        }
    }
}
