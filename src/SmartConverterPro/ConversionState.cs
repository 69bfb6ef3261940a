namespace SmartConverterPro
{
    /// <summary>
    /// STATE_OPENERROR is a separate value from STATE_ERROR, so a switch over this enum has to
    /// handle both.
    /// </summary>
    public enum ConversionState
    {
        STATE_OPENING,
        STATE_READY,
        STATE_CONVERTING,
        STATE_SENDING,
        STATE_SUCCESS,
        STATE_ERROR,
        STATE_OPENERROR
    }

    /// <summary>
    /// StatusControl shows its progress bar only for PROCESSING and red text only for ERROR.
    /// </summary>
    public enum StatusType
    {
        READY,
        PROCESSING,
        SENDING,
        SUCCESS,
        ERROR
    }
}
