// Stand-in for the namespace of the QuickSave asset (CI.QuickSave): the game only imports it, so it holds just the
// settings class that its readers and writers take.
namespace CI.QuickSave
{
    public enum SecurityMode { None, Aes, Base64 }
    public enum CompressionMode { None, Gzip }

    public class QuickSaveSettings
    {
        public SecurityMode SecurityMode { get; set; }
        public string Password { get; set; }
        public CompressionMode CompressionMode { get; set; }
    }
}
