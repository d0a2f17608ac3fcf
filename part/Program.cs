/// <summary>
/// Runs an external program to completion and prints OK or NG from its exit code.
/// </summary>
internal class Program
{
    static int Main(string[] args)
    {
        var process = System.Diagnostics.Process.Start("AiryRemocon");
        // ExitCode can be read only after the process has exited.
        process.WaitForExit();
        if (process.ExitCode == 0)
        {
            System.Console.WriteLine("OK");
        }
        else
        {
            System.Console.WriteLine("NG");
        }
        // Returns zero whatever the child's exit code.
        return 0;
    }
}
