// Working replacement of the maker's toolkit, called members only: window shapes (callers use both spellings).
namespace BGC.Audio.Windowing
{
    public enum Function
    {
        Hann,
        ApproximateKBDWindow
    }

    public static class Windowing
    {
        public enum Function
        {
            Hann,
            ApproximateKBDWindow
        }
    }
}
