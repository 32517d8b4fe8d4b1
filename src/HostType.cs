namespace Desktop
{
    /// <summary>
    /// The server environments that Host can point at.
    /// </summary>
    internal enum HostType
    {
        HostProduction,
        HostStaging,
        HostLocal,
        HostProto
    }

    /// <summary>
    /// Where the editor and element assets come from: files beside the program or the server.
    /// </summary>
    internal enum ResourcesType
    {
        Embedded,
        Server
    }
}
