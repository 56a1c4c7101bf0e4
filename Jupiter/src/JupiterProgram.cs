using Jupiter.JupiterSDK;

namespace Jupiter
{
    /// <summary>
    /// Main does nothing. All behavior is reached through NordeviaPlugin.
    /// </summary>
    internal class JupiterProgram
    {
        public static void Main(string[] args)
        {
        }
    }
}
