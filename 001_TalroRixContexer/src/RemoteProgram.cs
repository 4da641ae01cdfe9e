/*
 * Gives outside callers an entry point that hands their arguments straight to Startup.Main.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// 外部から起動するための入口です。
    /// </summary>
    public class RemoteProgram
    {
        public static void Run(string[] args)
        {
            Startup.Main(args);
        }
    }
}
