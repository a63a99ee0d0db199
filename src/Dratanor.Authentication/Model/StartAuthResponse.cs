namespace Dratanor.Authentication.Model
{
    /// <summary>
    /// Response of the start step; Result carries the session and challenges.
    /// </summary>
    public class StartAuthResponse
    {
        public bool Success { get; set; }

        public Result Result { get; set; }
    }
}
