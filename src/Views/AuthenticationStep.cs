namespace NorviVik.Views
{
    /// <summary>
    /// Standard authentication process steps.
    /// </summary>
    public enum AuthenticationStep
    {
        Connecting,
        SendingData,
        Processing,
        WaitingResponse,
        ReceivingResult,
        Complete
    }
}
