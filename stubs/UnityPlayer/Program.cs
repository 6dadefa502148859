// Part of the Unity stand-in: the host that plays the part of Unity's player executable.
namespace UnityPlayer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}
