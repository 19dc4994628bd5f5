namespace Utility.Enums
{
    /// <summary>
    /// Permission level held by RSPermissionModel.
    /// </summary>
    public enum RSPermission
    {
    }

    /// <summary>
    /// Security kind of a wireless network profile; XML writes it by name.
    /// </summary>
    public enum WifiSecurityType
    {
        Open,
        WEP,
        WPA,
        WPA2,
        WPA2Enterprise
    }

    /// <summary>
    /// The update lists read from the device, and the status each update is tagged with.
    /// </summary>
    public enum UpdateStatusEnum
    {
        availableupdates,
        servicingupdates,
        installableupdates,
        historyupdates,
        downloadedupdates
    }
}
