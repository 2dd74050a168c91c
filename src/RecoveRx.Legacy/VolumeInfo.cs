namespace RecoveRx
{
    /// <summary>
    /// A removable volume offered on the format tab: its root path, for example "E:\", and its
    /// total size in bytes.
    /// </summary>
    struct VolumeInfo
    {
        public string logicalPath;
        public long size;
    }
}
