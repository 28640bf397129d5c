namespace FVExtensions
{
    // What FVSessionFolder.FileOrDirectory finds at a path.
    public enum PathTypeEnum
    {
        NotFound,
        File,
        Directory
    }
}
