namespace AIBarDeviceManager
{
    /// <summary>
    /// Handlers of this type receive the data of an input report.
    /// </summary>
    public delegate void InputReportReceivedEventHandler(object sender, InputReportEventArgs e);
}
