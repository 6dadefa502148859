// Part of the Unity stand-in: Unity.Jobs, run at once on the calling thread (see README, stubs/).
namespace Unity.Jobs
{
    /// <summary>A job's completion handle; jobs finish when scheduled, so there is nothing to wait for.</summary>
    public struct JobHandle
    {
        public void Complete()
        {
        }
    }

    public interface IJob
    {
        void Execute();
    }

    public static class IJobExtensions
    {
        /// <summary>Runs the job now and returns a completed handle.</summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }
}
