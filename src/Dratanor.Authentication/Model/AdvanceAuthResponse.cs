namespace Dratanor.Authentication.Model
{
    /// <summary>
    /// Response of the advance step; Result carries the OAuth tokens.
    /// </summary>
    public class AdvanceAuthResponse
    {
        public bool Success { get; set; }

        public AdvanceAuthResult Result { get; set; }
    }
}
