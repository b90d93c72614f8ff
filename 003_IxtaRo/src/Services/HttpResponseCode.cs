namespace IxtaRo.Services
{
    /// <summary>
    /// Airtel Money transaction statuses, numbered as the statuses that AirtelMoney lists.
    /// </summary>
    public enum HttpResponseCode
    {
        PendingSecurityValidationCode = 68,
        AuthorizationReturnedCode = 409,
        RequestHasNotBeenHandledCode = 200,
    }
}
