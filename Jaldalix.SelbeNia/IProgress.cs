namespace Jaldalix.SelbeNia
{
    /// <summary>
    /// Contravariant, so a reporter of a base type accepts more derived values.
    /// </summary>
    public interface IProgress<in T>
    {
        // Summary:
        //     Reports a progress update.
        //
        // Parameters:
        //   value:
        //     The value of the updated progress.
        void Report(T value);
    }
}
